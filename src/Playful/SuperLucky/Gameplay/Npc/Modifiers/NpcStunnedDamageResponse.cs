/*
 * Stuns the NPC on stun interaction events that pass the alive, can-be-stunned and damage-type
 * checks. StunCount counts successful stuns during one stunned stretch and is reset by Update once
 * the NPC leaves the stunned state. A hit on an already stunned NPC can kill it outright or first
 * send a bounce event before the stun is reapplied.
 */
namespace Playful.SuperLucky.Gameplay.Npc.Modifiers {
	using UnityEngine;
	using Playful.Unity.Debug;
	using Playful.SuperLucky.Interactions;

	public class NpcStunnedDamageResponse : NpcDamageResponse {

		#region Serialized Inspector Members

		[Header("Stun Response")]
		[SerializeField]
		private float _stunDuration = 1f;

		[SerializeField]
		private bool _bounceIfAlreadyStunned;
		[SerializeField]
		private bool _dieIfAlreadyStunned;
		[SerializeField]
		float deathDuration = 0f;

		#endregion

		protected void Start() {
			base.Start();
			Events.RegisterEventHandler<StunInteractionEvent>(OnStunInteractionEvent);
		}

		public int StunCount { get; private set; }

		public void Update() {
			if (NPC == null) {
				// Disables itself rather than dereferencing a missing NPC every frame.
				enabled = false;
				return;
			}
			if (NPC.State != NPCState.Stunned) {
				StunCount = 0;
			}
		}

		private void OnStunInteractionEvent(StunInteractionEvent e) {
			if (this == null) {
				return;
			}

			if (NPC.IsAlive == false || NPC.CanBeStunned == false) {
				return;
			}

			if (DamageTypeResponseEnabled(e.DamageType) == false) {
				return;
			}

			if (NPC.State == NPCState.Stunned) {
				if (_dieIfAlreadyStunned) {
					NPC.Die(e.DeathType, e.DamageType);
					return;
				} else if (_bounceIfAlreadyStunned) {
					// A tail swipe bounces along the swipe direction; any other damage type
					// bounces straight up.
					var momentumFudge = HelperFunctions.EnsureComponent<MomentumFudge>(this);
					if (e.DamageType == DamageType.TailSwiped) {
						momentumFudge.MomentumDirection = e.Direction;
					} else {
						momentumFudge.MomentumDirection = Vector3.up;
					}

					var bounceEvent = new BounceInteractionEvent(e.SourceComponent, Vector3.up, 3f, 3f, false);
					Events.SendEvent(bounceEvent);
				}
			}

			if (NPC.Visual.AnimationStunnedBooleanName != string.Empty) {
				NPC.Visual.Animator.SetTrigger(NPC.Visual.AnimationStunnedBooleanName);
			}

			// StunCount and acceptance differ: the count rises only when StunFor reports a stun,
			// but the event is accepted either way.
			var wasStunned = NPC.StunFor(_stunDuration);

			if(wasStunned) {
				StunCount++;
			}

			e.Accept();
			Events.SendEvent(new WasStunnedEvent());
		}

		protected override void DamageEventHandler(DamageInteractionEvent e) {
			
		}
	}
}
