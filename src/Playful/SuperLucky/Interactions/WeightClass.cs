using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
	/// <summary>
	/// How heavy an object counts as for bounces and knockbacks.
	/// </summary>
	public class WeightClass : MonoBehaviour
	{
		public enum Value
		{
			Light,
			Medium,
			Heavy
		}

		public Value Weight = Value.Medium;

		/// <summary>
		/// The weight of the object the component is on, or defaultValue when it has no WeightClass.
		/// </summary>
		public static Value Get(Component component, Value defaultValue = Value.Medium)
		{
			WeightClass weightClass = component != null ? component.GetComponent<WeightClass>() : null;
			return weightClass != null ? weightClass.Weight : defaultValue;
		}
	}
}
