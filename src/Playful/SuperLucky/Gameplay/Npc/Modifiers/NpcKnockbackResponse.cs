/*
 * Turns knockback interaction events into movement of the NPC, using the inspector-selected
 * response type. Start subscribes the handlers. The impact handler is subscribed only if
 * die-on-impact is enabled when Start runs. OnKnockbackInteractionEvent runs its gates in order:
 * damage-type filter, player-interaction cooldown, lethal or non-lethal condition, then a
 * combo-count window when a stun response is present. Only after that does it accept the event and
 * build a launch for NPC.Jump or a dedicated NPC call. Types that do not return early then set the
 * knockback state and start the interaction cooldown.
 */
namespace Playful.SuperLucky.Gameplay.Npc.Modifiers {
	using System;
	using UnityEngine;
	using Playful.SuperLucky.Gameplay.Npc;
	using Playful.SuperLucky.Interactions;
	using Playful.Unity.Physics;

	public class NpcKnockbackResponse : NpcDamageResponse {
		public enum KnockbackResponseType {
			[Header("Simple Hop on Platform Bounce Response")]
			SimpleHopResponse,

			[Header("KnockbackResponse")]
			NormalKnockbackResponse,
			[Obsolete]
			LegacyKickedResponse,
			PushFromPlayerOnly,
			WobbleAndKnockbackResponse,
			PushInPlayersPath,
			PushToSideOfPlayerPath,
			[Header("Simple Knockback")]
			SimpleKnockback,
			DirectionalKnockbackResponse,

			[Header("Advanced Knockback")]
			BossFightPushAwayFromPlayer,
		}


		#region Serialized Inspector Members

		[Header("Knockback Response")]
		[SerializeField]
		private KnockbackResponseType _knockbackType = KnockbackResponseType.NormalKnockbackResponse;

		[SerializeField]
		private bool _filterDamageTypes = false;

		/// <summary>
		/// A negative value leaves that end of the combo window open. Both bounds are read only
		/// when an NpcStunnedDamageResponse is on the same object.
		/// </summary>
		[SerializeField]
		private int _minKnockbackIfStunnedCount = -1;
		[SerializeField]
		private int _maxKnockbackIfStunnedCount = -1;

		[SerializeField]
		private bool _onlyKnockBackOnLethal = false;
		[SerializeField]
		private bool _onlyKnockBackOnNonLethal = false;

		[SerializeField]
		private bool _dieOnImpactIfLowHealth = false;

		[SerializeField]
		private bool _reflectToSource = false;

		[SerializeField]
		private float _knockbackHeight = 0.25f;
		[SerializeField]
		private float _knockbackDistance = 2;

		[Header("Simple Knockback Configurables:")]
		[SerializeField]
		private float _knockbackSpeed = 4f;
		[SerializeField]
		private float _knockbackDuration = 0.25f;

		#endregion

		/// <summary>
		/// Always sets the two flags opposite to each other, so exactly one lethal gate is active.
		/// If both flags are set from the inspector, every event is rejected, because the lethal
		/// state cannot be both true and false.
		/// </summary>
		public void SetKnockbackConditions(bool onlyOnLethal) {
			_onlyKnockBackOnLethal = onlyOnLethal;
			_onlyKnockBackOnNonLethal = !onlyOnLethal;
		}

		public KnockbackResponseType GetKnockbackResponseType {
			get { return _knockbackType; }
			private set { }
		}

		protected override void DamageEventHandler(DamageInteractionEvent e) {
		}

		protected void OnKnockbackInteractionEvent(KnockbackInteractionEvent e) {
			// Unity's overloaded == is true for a destroyed component whose handler is still
			// registered.
			if (this == null) {
				return;
			}

			// damageType is read only by the filter. When filtering is off, this default is never
			// used.
			DamageType damageType = DamageType.Default;

			if (_filterDamageTypes == true) {
				if (DeathTypeHelper.ConvertToDamageType(e.DeathType, out damageType) == false
					|| DamageTypeResponseEnabled(damageType) == false) {
					return;
				}
			}

			if (NPC.IsPlayerInteractionOnCooldown) {
				return;
			}

			// Counts as lethal when there is no Health component, when health is at or below zero,
			// or when the NPC is already dying.
			var lethalResponse = NPC.Health == null || NPC.Health.CurrentHealth <= 0 || NPC.State == NPCState.Dying;

			if (_onlyKnockBackOnLethal) {
				if (lethalResponse == false) {
					return;
				}
			}
			
			if (_onlyKnockBackOnNonLethal) {
				if (lethalResponse == true) {
					return;
				}
			}

			// Example with min 2 and max -1: combo 3 passes through maxStunTriggerResponse, while
			// combo 1 makes all four checks false and the event is ignored. Without the stun
			// component, the window is skipped.
			var hasStun = GetComponent<NpcStunnedDamageResponse>();
			var minStunTriggerResponse = _minKnockbackIfStunnedCount < 0 && e.ComboCount <= _maxKnockbackIfStunnedCount;
			var maxStunTriggerResponse = _maxKnockbackIfStunnedCount < 0 && e.ComboCount >= _minKnockbackIfStunnedCount;
			var noStunTriggerResponse = _minKnockbackIfStunnedCount < 0 && _maxKnockbackIfStunnedCount < 0;
			var rangeStunTriggerResponse = e.ComboCount >= _minKnockbackIfStunnedCount && e.ComboCount <= _maxKnockbackIfStunnedCount;

			if (hasStun && minStunTriggerResponse == false && maxStunTriggerResponse == false && noStunTriggerResponse == false && rangeStunTriggerResponse == false) {
				return;
			} 

			// Accepted before any branch runs, so PushFromPlayerOnly with no player still consumes
			// the event.
			e.Accept();

			if (_knockbackType == KnockbackResponseType.PushFromPlayerOnly) {
				if (e.Player) {
					NPC.KnockbackFromPlayer();
				}
				return;
			}

			Vector3 knockbackDirection;
			// The legacy path flattens the direction from the source to this object, or uses
			// -forward when there is no source. It launches the rigidbody at a point
			// _knockbackDistance ahead and _knockbackHeight up, with colliders off for 0.25 s. It
			// spins the body at one turn per second about that direction. A lethal kick on a
			// ball-spawning NPC dies at once; any other lethal hit dies after a beat-aligned
			// delay.
			if (_knockbackType == KnockbackResponseType.LegacyKickedResponse) {
				if (lethalResponse) {
					NPC.BeginDying(e.DeathType);
				}

				if (e.DeathType != DeathType.Squished) {
					Rigidbody rb = NPC.GetComponent<Rigidbody>();
					if (rb != null) {
						if (e.SourceComponent != null) {
							knockbackDirection = transform.position - e.SourceComponent.transform.position;
						} else {
							knockbackDirection = -transform.forward;
						}

						NPC.ReleaseConstraints();
						knockbackDirection.y = 0;
						knockbackDirection.Normalize();
						Vector3 anchor = NPC.transform.position + (knockbackDirection * _knockbackDistance + Vector3.up * _knockbackHeight);
						HelperFunctions.ToggleAllColliders(NPC.transform, false, true, false);
						HelperFunctions.DelayAction(NPC, () => {
							HelperFunctions.ToggleAllColliders(NPC.transform, true, true, false);
						}, 0.25f);
						rb.constraints = RigidbodyConstraints.None;
						rb.isKinematic = false;
						rb.useGravity = true;
						HelperFunctions.LaunchAt(rb, anchor, true, 5);
						rb.angularVelocity = knockbackDirection * (Mathf.PI * 2);
					}
				}

				if (lethalResponse) {
					if (e.DeathType == DeathType.Kicked && NPC.SpawnsBallProjectile && NPC.BallProjectilePrefab != null) {
						NPC.Die(e.DeathType);
					} else {
						HelperFunctions.DelayAction(NPC, () => {
							NPC.Die(e.DeathType);
						}, MusicClockSubscriber.DurationToNearestBeat(0.5f));
					}
				}
				return;
			}

			// IsReflected is set before SendBack, so the returned event is not reflected a second
			// time.
			if (_reflectToSource && !e.IsReflected) {
				e.IsReflected = true;
				e.SendBack(e);
			}

			knockbackDirection = e.Direction;
			knockbackDirection.y = 0;

			// A purely vertical hit leaves no horizontal direction, so it falls back to a hop
			// whatever the type. The hop is skipped while the NPC is already knocked back.
			if (_knockbackType == KnockbackResponseType.SimpleHopResponse || knockbackDirection.sqrMagnitude <= 0) {
				if (NPC.KnockedBack == false) {
					NPC.Jump(_knockbackHeight);
				}
			} else if (_knockbackType == KnockbackResponseType.PushInPlayersPath) {
				var player = Player.PlayerController.Instance;
				float shotTime;
				if (e.DeathDuration > 0) {
					shotTime = e.DeathDuration;
				} else {
					float jumpHeight = player.NormalJumpHeight * player.GroundTracker.SurfaceInfo.JumpMultiplier; ;
					float jumpSpeed = Player.PlayerController.CalculateJumpSpeed(jumpHeight);
					// Airtime of a player jump, up and down, is 2v/g. For example, v 10 and g 9.81
					// give about 2.04 s. The target is the player's horizontal velocity over that
					// time.
					shotTime = (2f * jumpSpeed / -Physics.gravity.y);
				}

				Vector3 playerVelocity = player.Velocity;
				playerVelocity.y = 0;
				Vector3 direction = transform.position - player.transform.position;
				// If the NPC is behind the player's motion, the start offset is dropped.
				if (Vector3.Dot(direction, playerVelocity) < 0) {
					direction = Vector3.zero;
				}
				Vector3 knockbackVelocity = Ballistics.CalculateLaunchVelocity(direction, playerVelocity * shotTime, -Physics.gravity.y, 10f, 100f, true);
				NPC.Jump(knockbackVelocity);
			} else if (_knockbackType == KnockbackResponseType.PushToSideOfPlayerPath) {
				var player = Player.PlayerController.Instance;

				Vector3 direction = (transform.position - player.transform.position).normalized;
				// The cross product of the player's forward and up is a horizontal sideways axis.
				// It is flipped toward whichever side the NPC is on.
				Vector3 localKnockbackDirection = Vector3.Cross(player.transform.forward, Vector3.up);
				float dotProduct = Vector3.Dot(localKnockbackDirection, direction);
				if (dotProduct < 0) {
					localKnockbackDirection = -localKnockbackDirection;
				}
				Vector3 knockbackVelocity = Ballistics.CalculateLaunchVelocity(Vector3.zero, localKnockbackDirection * _knockbackDistance, -Physics.gravity.y, 10f, 100f, true);
				NPC.Jump(knockbackVelocity);
			} else if (_knockbackType == KnockbackResponseType.SimpleKnockback) {
				NPC.KnockbackFromPosition(e.SourceObject.transform.position, _knockbackSpeed, _knockbackDuration);
				NPC.Visual.TriggerWobble();
				return;
			} else if (_knockbackType == KnockbackResponseType.DirectionalKnockbackResponse) {

				knockbackDirection.Normalize();

				// Horizontal reach is _knockbackDistance plus one. For example, distance 2 and
				// height 0.25 give 3 along the direction and 0.25 up.
				Vector3 outcome = knockbackDirection;
				outcome += Vector3.up * _knockbackHeight;
				outcome += knockbackDirection.normalized * _knockbackDistance;

				Vector3 knockbackVelocity =
				Ballistics.CalculateLaunchVelocity(

					Vector3.zero,

					outcome,

					-Physics.gravity.y, 10f, 100f, false);

				NPC.Jump(knockbackVelocity);

			} else if (_knockbackType == KnockbackResponseType.BossFightPushAwayFromPlayer) {
				var knockbackVelocity = Player.PlayerController.Instance.transform.forward * _knockbackSpeed;
				knockbackVelocity.y = 0;
				// For example, player forward (0.6,0,-0.8) at speed 4 gives (2.4,0,3.2) once z is
				// made positive. The NPC then faces opposite its travel.
				knockbackVelocity.z = Mathf.Abs(knockbackVelocity.z);

				NPC.transform.forward = -knockbackVelocity.normalized;

				NPC.Jump(knockbackVelocity);
			} else {
				knockbackDirection.Normalize();
				Vector3 knockbackVelocity = Ballistics.CalculateLaunchVelocity(Vector3.zero, knockbackDirection * _knockbackDistance, -Physics.gravity.y, 10f, 100f, true);
				NPC.Jump(knockbackVelocity);
			}

			if (_knockbackType == KnockbackResponseType.WobbleAndKnockbackResponse) {
				NPC.Visual.TriggerWobble();
			}

			// Only the boss type holds the knockback state for _knockbackDuration; every other
			// type passes 0.
			if (_knockbackType == KnockbackResponseType.BossFightPushAwayFromPlayer) {
				NPC.SetKnockbackState(false, _knockbackDuration);
			} else {
				NPC.SetKnockbackState(false, 0);
			}

			if (NPC.IsAlive) {
				NPC.CooldownPlayerInteraction();
			}
		}

		/// <summary>
		/// Kills with the Kicked death type when health is at or below 1 or there is no Health
		/// component.
		/// </summary>
		private void OnKnockbackImpact(NPCKnockbackImpactEvent e) {
			if (this == null) {
				return;
			}

			if(_dieOnImpactIfLowHealth == true) {
				if (NPC.Health == null || NPC.Health.CurrentHealth <= 1) {
					NPC.Die(DeathType.Kicked);
				}
			}
		}

		protected void Start() {
			if (NPC != null) {
				Events.RegisterEventHandler<HealthStateChangeEvent>(OnHealthStateChange);
				Events.RegisterEventHandler<DamageInteractionEvent>(DamageEventHandler);
				Events.RegisterEventHandler<KnockbackInteractionEvent>(OnKnockbackInteractionEvent);
				if (_dieOnImpactIfLowHealth == true) {
					Events.RegisterEventHandler<NPCKnockbackImpactEvent>(OnKnockbackImpact);
				}
			}
		}
	}
}
