using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Gameplay.Platforms;
using Playful.Unity.Effects;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Effects;
using UnityEngine;
using Playful.SuperLucky;

namespace Playful.SuperLucky.Gameplay.Pickups
{
	/// <summary>
	/// For coins spawned from a swoosh, we can auto pickup them up without interaction
	/// </summary>
	public class AutoPickupCoinFromSwoosh : MonoBehaviour
	{
		/// <summary>
		/// At most three coin sounds play within one window; extra coins still run their effects,
		/// but silently.
		/// </summary>
		private const int MaxConcurrentSounds = 3;
		private const float ConcurrentSoundThreshold = 0.1f;
		// Count of sounds within the last concurrent sound threshold
		private static int _concurrentSounds;
		// Time until value of _concurrentSounds is reset to 0
		private static float _concurrentSoundResetTimer;
		
		[SerializeField]
		private TrinketRewardData _rewardData;

		[SerializeField]
		private EffectData _effectData;

		private void Start()
		{
			// The window is a static float.MinValue while idle; a passed deadline resets the
			// count, and an idle timer starts a fresh count.
			if (_concurrentSoundResetTimer >= 0)
			{
				if (Time.time >= _concurrentSoundResetTimer)
				{
					_concurrentSoundResetTimer = float.MinValue;
					_concurrentSounds = 0;
				}
			}
			else
			{
				_concurrentSounds = 0;
			}
			
			// Effects run only when the manager accepts the collection, but the coin is destroyed
			// either way.
			if (TrinketRewardManager.NotifyTrinketCollected(_rewardData, gameObject.name) && _effectData != null)
			{
				bool playSound = false;
				// Either we haven't counted any recent sounds, or we aren't playing enough concurrent sounds
				if (_concurrentSounds < MaxConcurrentSounds)
				{
					if (_concurrentSoundResetTimer < 0)
					{
						// The window starts at the first sound, so sounds within 0.1 seconds of it
						// share one count of three.
						_concurrentSoundResetTimer = Time.time + ConcurrentSoundThreshold;
					}
					_concurrentSounds++;
					playSound = true;
				}
			
				_effectData.DoEffects(transform.position, Quaternion.identity, playSound);
			}

			Destroy(gameObject);
		}
	}
}
