/*
 * Finishes off an NPC when its health-state change is damaging and either reaches Dead or uses a
 * damage type in the instant-kill bitmask. Death is delayed by a beat-aligned duration, or
 * immediate when that duration is zero. Stun-only, cooldown and minimum-height gates can stop the
 * handler before it accepts the event.
 */
namespace Playful.SuperLucky.Gameplay.Npc.Modifiers {

	using UnityEngine;
	using Playful.Unity.Debug;
	using Playful.SuperLucky.Interactions;

	public class NpcReduceHealthDamageResponse : NpcDamageResponse {

		#region Serialized Inspector Members

		[SerializeField]
		private float _defaultDeathDuration = 0.5f;

		[SerializeField]
		private bool _onlyReduceHealthWhileStunned;

		[HideInInspector]
		public int InstantKillDamageTypes;

		[SerializeField]
		private bool _ignoreDeathDuration;

		[SerializeField]
		[Tooltip("Relative height of damage required to take effect")]
		private float _minHeightRequired;

		#endregion

		/// <summary>
		/// Example: a mask of 6 and a damage type valued 2 give 6&amp;2=2, which is an instant
		/// kill.
		/// </summary>
		private bool IsInstaKillDamageType(DamageType damageType) {
			return (InstantKillDamageTypes & (int)damageType) != 0;
		}

		protected override void DamageResponseHandler(HealthStateChangeEvent e) {
			if (_onlyReduceHealthWhileStunned && NPC.State != NPCState.Stunned) {
				return;
			}

			if (NPC.IsPlayerInteractionOnCooldown) {
				return;
			}

			float deathDuration = e.DamageInteractionEvent.DeathDuration;

			if (_ignoreDeathDuration) {
				deathDuration = 0;
			} else {
				// The event's own duration wins when it is positive, so the default applies only
				// at zero or below.
				deathDuration = deathDuration > 0 ? deathDuration : _defaultDeathDuration;
			}

			if (e.IsDamaging) {
				if(_minHeightRequired != 0) {
					// Example: min 1, source at y 3.5, NPC at 3 gives 0.5, so there is no damage
					// and the event is not accepted.
					float distanceFromUs = e.DamageInteractionEvent.SourceObject.transform.position.y - transform.position.y;
					if(distanceFromUs < _minHeightRequired) {
						// fail to do damage, too low.
						return;
					}
				}
				if (e.NewState == HealthState.Dead || IsInstaKillDamageType(e.DamageInteractionEvent.DamageType)) {
					NPC.SetKiller(e.SourceObject);
					if (deathDuration > 0) {
						NPC.BeginDying(e.DamageInteractionEvent.DeathType);
						HelperFunctions.DelayAction(NPC, () => { NPC.Die(e.DamageInteractionEvent); }, MusicClockSubscriber.DurationToNearestBeat(deathDuration));
					} else {
						NPC.Die(e.DamageInteractionEvent);
					}
				}
			}
			// Non-damaging changes are still accepted here.
			e.Accept();
		}
	}
}
