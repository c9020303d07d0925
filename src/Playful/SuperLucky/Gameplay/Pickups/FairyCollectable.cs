using Playful.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Audio;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Pickups
{
	/// <summary>
	/// A fairy pickup that a break effect can spawn. The player touching it collects it once: its
	/// collect sound plays, it counts as a foxberry pickup, FairyPickupCollectedEvent goes out on its
	/// events and the fairy is removed.
	/// </summary>
	public class FairyCollectable : TriggerOnPlayerTrigger
	{
		public class FairyPickupCollectedEvent
		{
		}

		public string CollectSound = "foxberry_collect";

		private bool _collected;

		protected override void OnPlayerEnter(PlayerController player)
		{
			if (_collected)
			{
				return;
			}
			_collected = true;

			PlayfulAudio.PostEventAt(CollectSound, transform.position);
			WorldPickup.DoEffect(PickupEffect.FoxBerry, transform);
			this.SendEvent(new FairyPickupCollectedEvent());
			Destroy(gameObject);
		}
	}
}
