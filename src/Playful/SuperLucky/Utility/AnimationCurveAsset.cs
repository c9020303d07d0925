using UnityEngine;

namespace Playful.SuperLucky.Utility
{
	/// <summary>
	/// Class to store an animation curve in an asset.
	/// </summary>
	[CreateAssetMenu]
	public class AnimationCurveAsset : ScriptableObject
	{
		public AnimationCurve AnimCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
	}
}
