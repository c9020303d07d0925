using UnityEngine;

namespace Playful.SuperLucky.Effects
{
	/// <summary>
	/// The effects of the player's feet: LandEvent plays the landing effect.
	/// </summary>
	public class PlayerStepEffects : MonoBehaviour
	{
		public string LandEffect;

		public void LandEvent()
		{
			if (!string.IsNullOrEmpty(LandEffect))
			{
				EffectUtil.PlayEffect(transform, LandEffect, false, false);
			}
		}
	}
}
