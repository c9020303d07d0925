using System;
using UnityEngine;

namespace Playful.SuperLucky.VFX
{
	/// <summary>
	/// A range set in the inspector, from which a value is drawn at random.
	/// </summary>
	[Serializable]
	public class RangeValue
	{
		public float Min;
		public float Max;

		public RangeValue(float min, float max)
		{
			Min = min;
			Max = max;
		}

		/// <summary>
		/// A fresh value between Min and Max, both included.
		/// </summary>
		public float RandomInRange
		{
			get { return UnityEngine.Random.Range(Min, Max); }
		}
	}
}
