using UnityEngine;

namespace Playful.SuperLucky.Effects
{
	/// <summary>
	/// A trail left by a swinging part, such as the tail; LifeTime is how long its points last.
	/// </summary>
	public class ArcTrail : MonoBehaviour
	{
		public float LifeTime = 0.25f;
	}
}
