/*
 * Drives the player's default walking, running and airborne movement. It reads input to start
 * burrowing, pickup use and drops, stomps, tail swipes, jumps and ledge grabs, then works out the
 * horizontal velocity it hands to the controller. EvaluateInput runs the creature-bounce, action,
 * jump and ledge-grab checks in that order. ApplyMotor builds a target speed from walk speed,
 * crouch, slow, carry, sprint, jump type and surface, then blends the controller's velocity toward
 * it in either an air-or-sliding branch or a ground branch. Event handlers reset flags such as
 * _wasGrounded and _jumpedOffSlope that ApplyMotor reads, and quick turns, skids and ledge grabs
 * are timed against Time.time using fields kept between calls.
 */
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.Unity.Debug;
using Playful.SuperLucky.Utility;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Input;
using Playful.Events;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Gameplay.Physics;
using UnityEngine;
using UnityEngine.Rendering;

namespace Playful.SuperLucky.Gameplay.Motors.Player
{
	using Physics = UnityEngine.Physics;

	/// <summary>
	/// Works through the Controller supplied by PlayerMotor. Most private fields are timestamps
	/// compared with Time.time, or flags carried from one ApplyMotor call to the next.
	/// </summary>
	public class PlayerDefaultMotor : PlayerMotor
	{
		/// <summary>
		/// Animator trigger fired when a jump press is refused while carrying an object. A null or
		/// empty value skips the trigger.
		/// </summary>
		public string PlayerAnimStringFailedJump = "FailedJump";
		
		public float CrouchSpeed = 2.0f;
		/// <summary>
		/// Multiplied into the target speed after the slow and carry factors. For example, a walk
		/// speed of 6 while carrying and sprinting gives 6 * 0.75 * 1.75 = 7.875.
		/// </summary>
		public float SprintMultiplier = 1.75f;
		public float HoldingWalkSpeedRatio = 0.75f;
		/// <summary>
		/// Time.time when the last quick turn finished its boost. A new quick turn can start only
		/// after _quickTurnCooldown (0.22 s) has passed since then.
		/// </summary>
		private float _lastQuickTurnEndTime = 0;
		private float _quickTurnCooldown = 0.22f;
		/// <summary>
		/// For this many seconds after a ClimbDown jump, the world z component of the air velocity
		/// target is zeroed.
		/// </summary>
		public float ClimbDownNoZInputDuration = 0.5f;
		/// <summary>
		/// After a ClimbHorizontal jump the target speed is ClimbHorizontalJumpSpeed for this many
		/// seconds, then WalkSpeed.
		/// </summary>
		public float ClimbHorizontalJumpBoostDuration = 0.25f;
		/// <summary>
		/// Window after a CreatureBounce jump in which a new jump press calls BounceOffCreature
		/// again.
		/// </summary>
		public float JumpComboGraceTime = 0.1f;
		/// <summary>
		/// Landing bounces weaker than this are dropped. On surfaces with Bounciness above 1 they
		/// are raised to this value instead.
		/// </summary>
		public float MinimumBounceSpeedThreshold = 4.0f;
		/// <summary>
		/// On the first grounded frame after the air, input shorter than this gives a target speed
		/// of zero. Longer input scales the target speed by the dot of the input direction with the
		/// velocity direction.
		/// </summary>
		public float MinMagnitudeForLocalVelocityToBeValidDirection = 0.1f;
		/// <summary>
		/// Horizontal speed above which a hard reversal starts a quick turn, or releasing input
		/// starts a skid.
		/// </summary>
		public float QuickStopSpeedThreshold = 7.0f;
		public float SkidDuration = 0.07f;
		/// <summary>
		/// The slope strength grows by an accelerating rate on each sloped frame and is capped at
		/// this value.
		/// </summary>
		public float MaximumSlopeStrength = 1.0f;
		public float SlopeStrengthAcceleration = 0.5f;
		
		[Tooltip("Print ledge grab debug information to the console")]
		public bool DebugLedgeGrab = false;
		
		/// <summary>
		/// Returns the begin time of the current quick stop skid.
		/// </summary>
		public float SkidBeginTime { get; protected set; }

		/// <summary>
		/// Returns true if the player is currently quick-stop skidding.
		/// </summary>
		public bool IsSkidding
		{
			get
			{
				// The skid ends as soon as the controller leaves the Default state, even if
				// SkidDuration has not elapsed.
				return Time.time < SkidBeginTime + SkidDuration &&
				       (Controller.ControllerState == PlayerControllerState.Default);
			}
		}

		/// <summary>
		/// Returns the skid speed from the last quick stop.
		/// </summary>
		public float SkidBeginSpeed { get; protected set; }

		/// <summary>
		/// [0,1] the progress of the current skid
		/// </summary>
		public float SkidProgress
		{
			get
			{
				// For example, with SkidDuration 0.07, a read 0.035 s after SkidBeginTime gives
				// 0.5. Outside a skid this returns 1.
				return IsSkidding ? (Time.time - SkidBeginTime) / SkidDuration : 1f;
			}
		}

		private bool _wasNormalJumping = false;
		/// <summary>
		/// Set false in the air branch and when the controller enters a state this motor does not
		/// handle. Set true on a grounded frame with movement input. The ground branch uses it to
		/// tell a landing frame from later frames.
		/// </summary>
		private bool _wasGrounded;
		private bool _wasSkidding;
		/// <summary>
		/// Cleared by flat-ground jumps and by any move state other than InAir or OnSlope. While
		/// set off flat ground, input is damped against the slope, and in the air the XZ target is
		/// the raw input.
		/// </summary>
		private bool _jumpedOffSlope = false;

		/// <summary>
		/// Slope damping inputs. _lastJumpSlopeStrength is the lerp weight applied to the input,
		/// while _slopeStrength and _slopeStrengthVelocity accumulate on every sloped frame.
		/// </summary>
		private Vector3 _slopeNormal;
		private float _slopeStrength;
		private float _lastJumpSlopeStrength;
		private float _slopeStrengthVelocity = 0.0f;
		/// <summary>
		/// The pickup seen on the previous evaluation. A newly picked object is only recorded on
		/// its first frame, so no use or drop happens on that frame.
		/// </summary>
		private Transform _lastKnownPickup;

		private Vector3 _hardInputDirection = Vector3.zero;
		private float _hardInputTime = -100.0f;

		/// <summary>
		/// Set by the delayed ledge-grab exit. The next ground-branch ApplyMotor consumes it to
		/// give one burst of LedgeExitSpeed, scaled by the squared input magnitude.
		/// </summary>
		private bool _justExitedLedgeGrab = false;
		public float LedgeExitSpeed;

		/// <summary>
		/// Time.time when the last ledge grab began. It gates JumpLedgeCooldown and the
		/// JumpLedgeForceDuration window of a LedgeJump.
		/// </summary>
		public float LastLedgeJump;
		private float _ledgeJumpTime = 0.5f;
		[Tooltip("Inset from the edge for calculating the position to jump to.")]
		public float JumpLedgeInset = 0.6f;
		[Tooltip("How long between each ledge jump that we can perform another jump.")]
		public float JumpLedgeCooldown = 0.5f;
		[Tooltip("How long after *any* jump that we must wait before we can ledge jump.")]
		public float JumpLedgeMinDelaySinceJump = 0.25f;
		[Tooltip("How long the ledge-jump should attempt to force the player towards the ledge point.")]
		public float JumpLedgeForceDuration = 0.5f;

		/// <summary>
		/// The ledge target is stored in the anchor's local space, so a moving ledge carries the
		/// target with it. TransformPoint rebuilds the target each frame in ApplyMotor.
		/// </summary>
		private Vector3 _jumpLedgeLocalPosition;
		private Transform _jumpLedgeAnchor = null;

		/// <summary>
		/// Limits the failed-jump animation to at most once every 0.5 s.
		/// </summary>
		private float _lastTimeFailedJump;

		[SerializeField, Tooltip("[0,1] Min input magnitude to do a 'slow start' that exponentially accels")]
		private float _inputMagnitudeRampThreshhold = 0.55f;

		private bool _isRunSpeedRamping;

		/// <summary>
		/// Window after a quick turn starts during which the character is held at zero speed while
		/// input decides whether the reversed velocity is kept.
		/// </summary>
		[SerializeField]
		private float _quickTurnTimer = 0.1f; 	
		private const float _quickStopRumbleIntensity = 0.15f;
		private const float _quickStopRumbleDuration = 0.1f;

		/// <summary>
		/// Ground blend sharpness used when the local speed is at or below _lowSpeed (3). Speeds
		/// between 3 and 5.5 use 9.8, and faster speeds use 8.2 with a damping factor.
		/// </summary>
		public float _groundSharpnessAtLowSpeed = 10.9f;

		private bool _wasTailSwipingLastFrame = false;
		/// <summary>
		/// Tail-swipe lunge timing. On combo 2 the lunge lasts 0.14 s, otherwise 0.07 s, followed
		/// by a 0.04 s slower phase. Lunge speeds are multiplied by the input magnitude.
		/// </summary>
		private const float _tailSwipeLungeDurationLong = 0.14f;
		private const float _tailSwipeLungeDurationShort = 0.07f;
		private const float _tailSwipeLungeDecelerationDuration = 0.04f;
		private const float _tailSwipeLungeFullSpeed = 6.8f;
		private const float _tailSwipeLungeSlowSpeed = 3.0f;
		private const float _tailSwipeExitSpeedRatio = 0.6f;

		/// <summary>
		/// While falling toward a sensed landing point, points within 0.5 m horizontally also move
		/// the position directly. The air velocity steers toward up to 10 units/s, changing by at
		/// most 20 units/s each second.
		/// </summary>
		private const float TargetingCloseDistance = 0.5f;
		private const float TargetingSpeed = 10f;
		private const float TargetingAcceleration = 20f;

		/// <summary>
		/// Quick-turn state: the reversed velocity to resume with, whether input still supports it,
		/// whether a turn is active, and its start time.
		/// </summary>
		private Vector3 _quickTurnVelocity;
		private bool _useQuickTurnVelocity;
		private bool _justQuickTurned;
		private bool _isQuickTurning;
		private float _quickTurnTime;
		private float _currentJumpSpeed;
		private float _lastJump;
		private float _boostDuration = 0.25f;

		/// <summary>
		/// Curves that map input volatility and input magnitude to multipliers on the ground target
		/// speed. They are used only on flat ground outside quick turns and skids.
		/// </summary>
		[SerializeField]
		private AnimationCurveAsset _inputVolatilityIntoSpeedReduction;

		[SerializeField]
		private AnimationCurveAsset _inputMagnitudeIntoTargetSpeedReduction;

		/// <summary>
		/// Either 1 or _turnBoostMultiplierMax (1.33). It is multiplied into the ground target
		/// speed during a sharp-turn boost.
		/// </summary>
		private float _isSharpTurningBoostMultiplier = 1.0f;

		/// <summary>
		/// A dot of -0.9 between the velocity direction and the input direction means the input
		/// points more than about 154 degrees away from the motion.
		/// </summary>
		private const float _sharpTurnDot = -0.9f;
		private const float _quickTurnTargetVelocityThreshold = -0.01f;
		private const float _quickTurnSpeedReductionFactor = 1.25f;
		/// <summary>
		/// During the quick-turn window, input whose direction has a dot below 0.4 with the
		/// reversed velocity drops that velocity.
		/// </summary>
		private const float _quickTurnDotProdValueToDropSpeed = 0.4f;

		private Vector3 _tailSwipeLungeDirection;
		private bool _tailSwipeLungeBegan;

		private const float _groundSharpnessAtHighSpeed = 8.2f;
		private const float _groundSharpnessAtMediumSpeed = 9.8f;

		private const float _mediumSpeed = 5.5f;
		private const float _lowSpeed = 3f;

		/// <summary>
		/// In the air, input more than about 127 degrees from the velocity (dot below -0.6)
		/// switches to the high sharpness. Tail swipes use 120 regardless.
		/// </summary>
		private const float _airSharpTurnDot = -0.6f;
		private const float _airSharpnessHigh = 65f;
		private const float _airSharpnessTailSwipe = 120f;
		private float _airSharpnessNormal = 24f;

		/// <summary>
		/// Translational damping override for the free-look camera during a tail-swipe lunge. The
		/// override is removed on the first ground frame after the swipe.
		/// </summary>
		private const float _tailSwipeCameraDamping = 0.6f;
		private const float _tailSwipeCameraDampingTime = 0.15f;

		/// <summary>
		/// A sharp-turn boost needs a dot below 0.44, a speed of at least 8 and an input of at
		/// least 0.98, and no quick turn in the last 0.15 s. The resulting target speed is capped
		/// at 12.5.
		/// </summary>
		private const float _turnBoostMultiplierMax = 1.33f;
		private const float _turnDotMinToCheckForTurnBoost = 0.44f;
		private const float _turnBoostCooldownAfterQuickturn = 0.15f;
		private const float _maxTargetSpeed = 12.5f;

		/// <summary>
		/// Starts far in the past so that any elapsed-time comparison against it begins long
		/// expired.
		/// </summary>
		private float _lastTimeInAir = -2.1474836E+09f;

		private float _boostTime;
		private bool _sharpTurning;
		private const float _minSpeedToAllowTurnBoost = 8.0f;
		private const float _minInputMagnitudeToAllowTurnBoost = 0.98f;

		/// <summary>
		/// How long a ledge grab locks the position. It is also the time over which the temporary
		/// collider grows to full size.
		/// </summary>
		public float LedgeGrabDuration = 0.6f;

		private const string _landingRumbleProfilePath = "RumbleProfiles/PlayerLanded";
		private RumbleProfile _landingRumbleProfile;
		/// <summary>
		/// Landing rumble plays only when more than 0.3 s have passed since the move state last
		/// became InAir.
		/// </summary>
		private const float _lastTimeInAirDelayForLandingRumble = 0.3f;

		/// <summary>
		/// Optional. When null, the air branch does no landing-point targeting.
		/// </summary>
		[SerializeField]
		private LandingTargetSensor _defaultTargetingSensor;

		public bool IsLedgeGrabbing;

		#region Events


		/// <summary>
		/// Registers the jump and state-change handlers and loads the landing rumble profile. If
		/// the resource is missing, the profile stays null and OnMoveStateChanged skips the rumble.
		/// </summary>
		public override void Start()
		{
			base.Start();

			Events.RegisterEventHandler<PlayerControllerJumpEvent>(OnJumpEvent);
			Events.RegisterEventHandler<PlayerControllerStateChangeEvent>(OnStateChange);

			_landingRumbleProfile = Resources.Load<RumbleProfile>(_landingRumbleProfilePath);
		}

		/// <summary>
		/// Enemy squishing is enabled only while this motor is active. OnMotorDisabled turns it off
		/// again.
		/// </summary>
		public override void OnMotorEnabled()
		{
			base.OnMotorEnabled();

			Controller.SetCanSquishEnemies(true);
		}

		/// <summary>
		/// Clears the quick-turn state and the visual skid flag so neither leaks into the next
		/// motor's frames.
		/// </summary>
		public override void OnMotorDisabled()
		{
			base.OnMotorDisabled();

			CancelQuickTurn();
			Controller.VisualController.IsSkidding = false;
			Controller.SetCanSquishEnemies(false);
		}

		/// <summary>
		/// A jump keeps _jumpedOffSlope only when it is a Normal or Double jump from ground that is
		/// not flat. Any jump other than Double or SpinJump makes the double jump available again.
		/// </summary>
		private void OnJumpEvent(PlayerControllerJumpEvent e)
		{
			_wasNormalJumping = true;

			if (Controller.OnFlatGround || (
					Controller.JumpType != PlayerJumpType.Normal && Controller.JumpType != PlayerJumpType.Double))
			{
				_jumpedOffSlope = false;
			}

			if (Controller.JumpType != PlayerJumpType.Double && Controller.JumpType != PlayerJumpType.SpinJump)
			{
				Controller.DoubleJumpUsed = false;
			}
		}

		/// <summary>
		/// Entering a state outside StatesForMotor clears _wasGrounded. A later return to this
		/// motor therefore goes through the landing path first.
		/// </summary>
		private void OnStateChange(PlayerControllerStateChangeEvent e)
		{
			if (!StatesForMotor.Contains(e.NewState))
				_wasGrounded = false;
		}


		protected override void OnMoveStateChanged(PlayerMoveStateChangeEvent e)
		{
			// Any state other than InAir or OnSlope ends the off-slope input damping.
			if (e.NewState != PlayerMoveState.InAir && e.NewState != PlayerMoveState.OnSlope)
			{
				_jumpedOffSlope = false;
			}

			if (e.NewState == PlayerMoveState.InAir)
			{
				_lastTimeInAir = Time.time;
			}
			
			// _lastTimeInAir is only updated when the new state is InAir, which cannot meet the
			// Grounded condition here. The delay is therefore measured from the last take-off.
			if (Time.time - _lastTimeInAir > _lastTimeInAirDelayForLandingRumble && e.NewState == PlayerMoveState.Grounded && e.CurrentState == PlayerMoveState.InAir && _landingRumbleProfile != null)
			{
				_landingRumbleProfile.TryPlay(false);
			}
		}

		#endregion

		/// <summary>
		/// Used for a short jump. While rising, the upward speed is replaced with the speed that
		/// just reaches LastJumpPosition.y + SmallNormalJumpHeight. If the player is already at or
		/// above that height, only _wasNormalJumping is cleared.
		/// </summary>
		private void HalveVerticalVelocity()
		{
			Vector3 velocity = Controller.Velocity;

			if (velocity.y > 0.0f)
			{
				_wasNormalJumping = false;

				float targetHeight = Controller.LastJumpPosition.y + Controller.SmallNormalJumpHeight;
				float heightFromTarget = targetHeight - transform.position.y;

				if (heightFromTarget > 0)
				{
					Controller.HasDonePartialJump = true;

					// For example, 0.4 m below the short-jump apex gives the jump speed for a 0.4
					// m rise from the current position.
					velocity.y = PlayerController.CalculateJumpSpeed(heightFromTarget);

					Controller.Velocity = velocity;
					Controller.SetJumpProjection();
				}
			}
		}

		/// <summary>
		/// Casts along the segment from start to end, limited to its length and to the
		/// default-surface layers. The ray version below does the same without a radius.
		/// </summary>
		private bool DoSegmentLedgeSphereTrace(Vector3 start, Vector3 end, float radius, out RaycastHit hit)
		{
			int layer = GameConfiguration.LayerMaskForDefaultSurfaces;
			return Physics.SphereCast(start, radius, end - start, out hit, (end - start).magnitude, layer);
		}

		private bool DoSegmentLedgeTrace(Vector3 start, Vector3 end, out RaycastHit hit)
		{
			int layer = GameConfiguration.LayerMaskForDefaultSurfaces;
			return Physics.Raycast(start, end - start, out hit, (end - start).magnitude, layer);
		}

		#region Calculate Input

		/// <summary>
		/// The creature-bounce combo is checked first, so a jump press inside the grace window
		/// rebounds off the creature before the normal jump logic runs.
		/// </summary>
		public override void EvaluateInput()
		{
			if (Controller.Input.JumpDown && Controller.JumpType == PlayerJumpType.CreatureBounce && Time.time < Controller.LastJump + JumpComboGraceTime)
			{
				Controller.BounceOffCreature();
			}

			EvaluateActionState();
			EvaluateJumpState();
			EvaluateLedgeGrab();
		}

		/// <summary>
		/// Only the None action state is handled. During any other action, no burrow, pickup, stomp
		/// or tail-swipe input is read.
		/// </summary>
		private void EvaluateActionState()
		{
			switch(Controller.ActionState)
			{
				case PlayerActionState.None:
					var useTailSwipe = Controller.TailSwipeEnabled && Controller.Input.ActionButtonDown && !Controller.PerformAlternateAction;
					

					// A manual burrow press counts only when autoburrow is off. Autoburrow starts
					// a burrow on its own. Both require ground contact.
					if (!Controller.ShouldAutoburrow() && Controller.Input.BurrowPressed)
					{
						if (Controller.GroundTracker.OnAnyGround)
						{
							Controller.Collider.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.BeginBurrow));
						}
					}
					else if (Controller.ShouldAutoburrow() && Controller.GroundTracker.OnAnyGround)
					{
						Controller.Collider.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.BeginBurrow));
					}

					if (Controller.PickedUpObject != null)
					{
						var carryable = Controller.PickedUpObject.GetComponent<Carryable>();
						var actionOnUse = carryable != null && carryable.ActionOnUse;
						var  buttonDownToUse = carryable!=null && carryable.ButtonDownToUse;
						
						// Carryables flagged ButtonDownToUse are used on the InteractDown edge.
						// Others are used by InteractPressed.
						bool interactHit = (Controller.Input.InteractPressed && !buttonDownToUse ) || (Controller.Input.InteractDown && buttonDownToUse);
						bool interactDown = Controller.Input.InteractDown;

						// A heavy carried object turns a tail-swipe press into a failed-attack
						// animation.
						if ( carryable != null && carryable.IsHeavy && useTailSwipe)
						{
							Controller.VisualController.SetAnimTrigger(Controller.VisualController.FailedAttackTrigger);
							useTailSwipe = false;
						}

						// Recording a new pickup consumes this frame. Use and drop are only
						// checked from the next frame on.
						if(Controller.PickedUpObject != _lastKnownPickup)
						{
							_lastKnownPickup = Controller.PickedUpObject;
						}
						else if (actionOnUse && interactHit && !Controller.PerformAlternateAction)
						{
							Controller.UsePickup();
							Controller.Input.ConsumeActionButton();
						}
						else if (interactDown && !Controller.PerformAlternateAction)
						{
							Controller.TryDropPickup();
						}
						else if(Controller.Input.StompDown)
						{
							Controller.TryDropPickup();
							if(Controller.MoveState == PlayerMoveState.InAir)
							{
								Controller.AttackController.Stomp();
							}
						}
					}

					// Stomp takes priority over a tail swipe pressed on the same frame.
					if(Controller.Input.StompDown && Controller.MoveState == PlayerMoveState.InAir)
					{
						Controller.AttackController.Stomp();
					}
					else if (useTailSwipe)
					{
						Controller.TailSwipe();
					}

					break;
			}
		}

		private void EvaluateJumpState()
		{
			// Jumping is allowed while touching ground, or within JumpGracePeriod after the last
			// ground contact, provided no jump is already in progress.
			if ((Controller.TouchingGround ||
				(Time.time < Controller.GroundTracker.LastGroundContact + Controller.JumpGracePeriod)) &&
				Controller.JumpType == PlayerJumpType.None)
			{
				if (Controller.Input.JumpDown)
				{
					if (Controller.CanJump)
					{
						// When CanJump holds but the ground is not flat, this branch does nothing.
						if (Controller.OnFlatGround)
						{
							_jumpedOffSlope = false;
							Controller.Jump();
						}
					}
					else if (Time.time > _lastTimeFailedJump + 0.5f && Controller.PickedUpObject != null && Controller.MoveState != PlayerMoveState.InAir)
					{
						if (!string.IsNullOrEmpty(PlayerAnimStringFailedJump))
						{
							Controller.VisualController.Animator.SetTrigger(PlayerAnimStringFailedJump);
						}

						_lastTimeFailedJump = Time.time;
					}
					else if (!Controller.DoubleJumpUsed && Controller.DoubleJumpEnabled)
					{
						// The double jump takes a flat horizontal velocity of input times
						// WalkSpeed. For example, full input with a walk speed of 6 gives 6 along
						// the stick direction.
						float speed = Controller.WalkSpeed;

						Vector3 velocity = Controller.Input.WorldSpaceInput * speed;
						velocity.y = 0.0f;

						Controller.DoubleJump(velocity);
					}
				}
			}
			else
			{
				switch (Controller.ActionState)
				{
					case PlayerActionState.None:
						if (!Controller.DoubleJumpUsed && Controller.Input.JumpDown && Controller.DoubleJumpEnabled)
						{
							float speed = Controller.WalkSpeed;

							Vector3 velocity = Controller.Input.WorldSpaceInput * speed;
							velocity.y = 0.0f;

							Controller.DoubleJump(velocity);
						}
						else
						{
							// Outside the jump window, a burrow attempt switches to the Diving
							// state when the controller allows it.
							if (Controller.IsTryingToBurrow && Controller.CanBeginBurrowDiving)
							{
								Controller.SetDesiredControllerState(PlayerControllerState.Diving);
							}
						}

						break;
				}
			}

			if (Controller.TouchingGround)
			{
				

				// Sprinting is latched only while touching ground, so the air keeps the value from
				// the last grounded frame.
				Controller.Sprinting = Controller.SprintEnabled && Controller.Input.SprintButtonPressed &&
				                       !Controller.IsCrouching;
			}
		}

		/// <summary>
		/// A ledge grab needs the player to be off the ground, idle or tail swiping, not carrying,
		/// not burrow diving, not invulnerable, past both cooldowns, and falling. The geometry
		/// checks then need headroom, an open space ahead at head height, a level ledge top 1 to 2
		/// m above the feet, and room to stand on it. Each failed check returns early, with a log
		/// when DebugLedgeGrab is set.
		/// </summary>
		private void EvaluateLedgeGrab()
		{
		    if (Controller.MoveState != PlayerMoveState.Grounded)
		    {
                if (Controller.ActionState == PlayerActionState.None ||
                    Controller.ActionState == PlayerActionState.TailSwipe)
                {
                    if (Controller.PickedUpObject == null && !Controller.IsBurrowDiving)
                    {
	                    
	                    if (Controller.Health.Invulnerable)
	                    {
		                    if(DebugLedgeGrab)
		                    {
			                    DebugPlayful.LogError("LG: took damage");
		                    }
		                    return;
	                    }
	                    
                        if(Time.time < LastLedgeJump + JumpLedgeCooldown)
                        {
	                        if(DebugLedgeGrab)
	                        {
		                        DebugPlayful.LogError("LG: on ledge grab cooldown");
	                        }
	                        return;
                        }

                        if(Time.time < Controller.LastJump + JumpLedgeMinDelaySinceJump)
                        {
                            if(DebugLedgeGrab)
                            {
	                            DebugPlayful.LogError("LG: jump cooldown");
                            }
                            return;
                        }
                        
                        // Only a falling player can grab, except during a BurrowJump.
                        if(Controller.Velocity.y >= 0 && Controller.JumpType != PlayerJumpType.BurrowJump)
                        {
                            if(DebugLedgeGrab)
                            {
	                            DebugPlayful.LogError("LG:positive y velocity");
                            }
                            return;
                        }

                        RaycastHit hit;

	                        // Excludes the Player and NoPhysics layers from the probe rays below.
	                        var layerMask = ~((1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("NoPhysics")));
	                    
	                        // Probes from 0.1 m above to 0.5 m below the feet. A hit normal with y
	                        // above 0.64 (slopes under about 50 degrees) counts as standing
	                        // ground.
	                        if (DoSegmentLedgeTrace(transform.position + Vector3.up * 0.1f, transform.position + Vector3.down * 0.5f, out hit))
	                        {
		                        if (hit.normal.y > 0.64f)
		                        {
			                        if (DebugLedgeGrab)
			                        {
				                        DebugPlayful.LogError("LG: On the ground already");
			                        }

			                        return;
		                        }
	                        }

	                        // The probe point sits 2 m above the feet and 1.5 m ahead. The four
	                        // corners form a 1 m square around it on the horizontal plane.
	                        var playerPosition = transform.position + Vector3.up * 2f;
	                        var targetCenter = playerPosition + transform.forward * 1.5f;

	                        var forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
	                        var right = Vector3.ProjectOnPlane(transform.right, Vector3.up);
	                        var size = 0.5f;

	                        var targetCornerFR = targetCenter + forward * size - right * size;
	                        var targetCornerFL = targetCenter + forward * size + right * size;
	                        var targetCornerBR = targetCenter - forward * size - right * size;
	                        var targetCornerBL = targetCenter - forward * size + right * size;

	                        // Anything within 2 m straight above the feet blocks the grab.
	                        if (Physics.Raycast(transform.position, Vector3.up, out hit, 2f, layerMask))
	                        {
		                        if (DebugLedgeGrab)
		                        {
			                        DebugPlayful.LogError("LG: Above Fail");
		                        }

		                        return;
	                        }

	                        // Check 1m behind target
	                        if (Physics.Raycast(playerPosition - forward * 1f, forward, out hit, 3f, layerMask))
	                        {
		                        // Reached when the horizontal ray at head height, starting 1 m
		                        // behind and running 3 m forward (to 2 m ahead), hits something.
		                        // The space above the ledge must be open.
		                        if (DebugLedgeGrab)
		                        {
			                        DebugPlayful.LogError("LG: Above Front Fail:" + hit.collider.gameObject.name);
		                        }

		                        return;
	                        }

	                        var rayLength = 1f;
	                        // The downward ray from 2 m up, with a 1 m length, only hits a surface
	                        // between 1 and 2 m above the player's feet.
	                        if (!Physics.Raycast(targetCenter, Vector3.down, out hit, rayLength, layerMask))
	                        {
		                        if (DebugLedgeGrab)
		                        {
			                        DebugPlayful.LogError("LG: No Ledge Fail");
		                        }

		                        return;
	                        }

	                        // The ledge object must carry a SurfaceModifier and must not carry
	                        // DisableLedgeGrab.
	                        if (hit.transform.FindComponent<DisableLedgeGrab>() != null ||
	                            !hit.transform.FindComponent<SurfaceModifier>())
	                        {
		                        if (DebugLedgeGrab)
		                        {
			                        DebugPlayful.LogError("LG: LG Disabled or No Surface Modifier");
		                        }

		                        return;
	                        }

	                        UnityEngine.Debug.DrawLine(hit.point, hit.point + hit.normal * 1.1f, Color.yellow, 10.0f);
	                        // A 1 m sphere centred 1.1 m out along the ledge normal must be empty,
	                        // so there is room to stand on top.
	                        if (Physics.CheckSphere(hit.point + hit.normal * 1.1f, 1f, layerMask))
	                        {
		                        if (DebugLedgeGrab)
		                        {
			                        DebugPlayful.LogError("LG: Check Sphere Fail");
		                        }

		                        return;
	                        }

	                        RaycastHit hitFR;
	                        RaycastHit hitFL;
	                        RaycastHit hitBR;
	                        RaycastHit hitBL;

	                        // All four corners must also find ground within 1 m, so the ledge is
	                        // at least as wide as the square.
	                        if (!Physics.Raycast(targetCornerFR, Vector3.down, out hitFR, rayLength, layerMask) ||
	                            !Physics.Raycast(targetCornerFL, Vector3.down, out hitFL, rayLength, layerMask) ||
	                            !Physics.Raycast(targetCornerBR, Vector3.down, out hitBR, rayLength, layerMask) ||
	                            !Physics.Raycast(targetCornerBL, Vector3.down, out hitBL, rayLength, layerMask))
	                        {
		                        if (DebugLedgeGrab)
		                        {
			                        DebugPlayful.LogError("LG: Raycast Area Check Fail");
		                        }

		                        return;
	                        }

	                        // Each corner may differ from their average height by at most 0.5 m.
	                        // For example, corner heights 1.0, 1.2, 1.1 and 1.7 average 1.25, and
	                        // the 1.7 corner fails.
	                        var ledgeY = hitFR.point.y + hitFL.point.y + hitBR.point.y + hitBL.point.y;
	                        ledgeY *= 0.25f;

	                        var ledgeDif = 0.5f;

	                        if (Mathf.Abs(hitFR.point.y - ledgeY) > ledgeDif ||
	                            Mathf.Abs(hitFL.point.y - ledgeY) > ledgeDif ||
	                            Mathf.Abs(hitBR.point.y - ledgeY) > ledgeDif ||
	                            Mathf.Abs(hitBL.point.y - ledgeY) > ledgeDif)
	                        {
		                        if (DebugLedgeGrab)
		                        {
			                        DebugPlayful.LogError("LG: Uneven Ground Fail");
		                        }

		                        return;
	                        }
	                        var ledgeSurfacePoint = hit.point;
                        
	                        // Refines the target. A sphere cast runs from half a metre up and 1 m
	                        // back from the ledge point, toward that point at foot height. When it
	                        // hits the wall, the target becomes the wall hit pushed JumpLedgeInset
	                        // past it along the player-to-ledge direction, kept at the ledge
	                        // height.
	                        var projectionPoint = ledgeSurfacePoint;
	                        projectionPoint.y = transform.position.y;
	                        
	                        var origin = transform.position + Vector3.up * 0.5f;
	                        origin += (origin - projectionPoint).normalized;

	                        RaycastHit secondaryCast;
	                        if(DoSegmentLedgeSphereTrace(origin, projectionPoint, 0.5f, out secondaryCast))
	                        {
		                        var originalY = ledgeSurfacePoint.y;
		                        ledgeSurfacePoint = secondaryCast.point + (projectionPoint - transform.position).normalized * JumpLedgeInset;
		                        ledgeSurfacePoint.y = originalY;
	                        }

	                        // Stamps the grab time for the cooldown and the LedgeJump force
	                        // window, and anchors the target to the ledge transform.
	                        LastLedgeJump = Time.time;

	                        _jumpLedgeAnchor = hit.transform;
	                        _jumpLedgeLocalPosition = _jumpLedgeAnchor.InverseTransformPoint(ledgeSurfacePoint);
	                        
	                        // A temporary kinematic body with a zero-size capsule, ignored by the
	                        // player's collider. It grows to 0.25 more than the player's height
	                        // and radius over LedgeGrabDuration and holds the spot while the
	                        // player's own colliders are off.
	                        GameObject ledgeGrabColliderObject = new GameObject();
	                        ledgeGrabColliderObject.name = "LedgeGrabCollider";
	                        ledgeGrabColliderObject.AddComponent<Rigidbody>();
	                        Rigidbody lgr = ledgeGrabColliderObject.GetComponent<Rigidbody>();
	                        lgr.isKinematic = true;
	                        
	                       
	                        ledgeGrabColliderObject.AddComponent<CapsuleCollider>();
	                        CapsuleCollider lgc = ledgeGrabColliderObject.GetComponent<CapsuleCollider>();
	                        lgc.radius = 0;
	                        lgc.height = 0;
	                        
	                        var playerCollider = base.gameObject.GetComponent<CharacterController>();
	                        
	                        Physics.IgnoreCollision(lgc, playerCollider);
	                        
	                        ledgeGrabColliderObject.AddComponent<IncreaseCapsuleColliderSizeOverTime>();
	                        
	                        (ledgeGrabColliderObject.GetComponent<IncreaseCapsuleColliderSizeOverTime>()).SetIncreaseValues(playerCollider.height + 0.25f, playerCollider.radius + 0.25f, LedgeGrabDuration);
	                        
	                        
	                        Controller.VisualController.SetAnimTrigger("LedgeGrab");

	                       
	                        
	                        /*
	                         * Breakdown:
	                         * 1. we reach a wall that we can ledge grab
	                         * 		- we check if the player is in a position to ledge grab (e.g not on the ground)
	                         * 		  and perform standard checks for ledge grabs like ground distance etc.
	                         * 		- if so, collectively make sure the ledge is correct by raycasting a certain distance
	                         * 		  from the ledge hit point
	                         * 2. Once a ledge grab is reached, we lock the players position by ANCHORING them to the point they are at on the ledge,
	                         *    allowing them to follow the exit to move in that moment should they end the ledge climb by jump, so that there is 
	                         *    no disconnect
	                         * 3. We then lock their position, starting to increase a capsule collider from it's starting values to the players
	                         * 	  original values.
	                         *    
	                         *    So now, to make them appear to be anchored to the point they are on, we magically increase a collider
	                         *    in the location of the player, this stops them from ghosting or falling below the ledge etc.
	                         *    
	                         *    This is because once we start the ledgeGrab, we DISABLE the player collider, so if they fall through they will
	                         *    just go directly infinitely down
	                         *    
	                         * 4. We then place the player so that they are an adequate distance from the wall
	                         * 
	                         * 5. After a delay we destroy our extra collider, re-enable the player collider, remove
	                         *    the position lock and let the player finally leave the ledge grab if they want to
	                         */
	                        
		                    HelperFunctions.DelayAction(this, ()=>
		                    {
			                    // Runs LedgeGrabDuration seconds later. It releases the position
			                    // lock, flags the ledge exit for ApplyMotor, destroys the
			                    // temporary collider and turns both player colliders back on.
			                    Controller.RemovePositionLock(this);
			                    Controller.CanTakeDamageWhilePositionLocked = false;
			                    
			                    _justExitedLedgeGrab = true;
			                    IsLedgeGrabbing = false;

			                    Destroy(ledgeGrabColliderObject);

			                    Controller.Collider.enabled = true;
			                    Controller.BodyCollider.enabled = true;

		                    }, LedgeGrabDuration);
		                    
		                    
		                    // These run immediately, in the same frame as scheduling. The delayed
		                    // callback reverses each of them.
		                    Controller.CanTakeDamageWhilePositionLocked = true;
		                    Controller.AddPositionLock(this);
		                    Controller.Collider.enabled = false;
		                    Controller.BodyCollider.enabled = false;
		                    
		                    Controller.gameObject.transform.position = ledgeSurfacePoint;

		                    IsLedgeGrabbing = true;
		                    // Centres the growing capsule half the player's height above the feet.
		                    ledgeGrabColliderObject.transform.position = Controller.gameObject.transform.position + Vector3.up * playerCollider.height * 0.5f;
                        }
                        }
		    }
		}
		#endregion

		#region Apply Motor

		/// <summary>
		/// Drops any stored reversed velocity and clears the quick-turn flag on both the motor and
		/// the visual controller.
		/// </summary>
		private void CancelQuickTurn()
		{
			_quickTurnVelocity = Vector3.zero;
			_useQuickTurnVelocity = false;
			_isQuickTurning = false;
			Controller.VisualController.IsQuickTurning = _isQuickTurning;
		}

		/// <summary>
		/// Returns false on every path. Sliding surfaces and airborne states use the first branch,
		/// which steers toward the input. Ground without sliding uses the second branch, which
		/// handles landings, quick turns, skids, turn boosts and tail-swipe lunges before blending.
		/// </summary>
		public override bool ApplyMotor()
		{
			// Without a controller, ground tracker or Rigidbody, no movement is applied this
			// frame.
			if (Controller == null || Controller.GroundTracker == null || Controller.GetComponent<Rigidbody>() == null)
			{
				return false;
			}
			
			if(PlayerController.LogPlayerMovementStats)
			{
				DebugPlayful.LogError("ApplyMotor Started");
			}
			SurfaceSettings surfaceSettings = Controller.GroundTracker.SurfaceInfo;

			// The target speed starts from the crouch or walk speed and is multiplied in turn by
			// the slow, carry and sprint factors.
			float targetSpeed = Controller.IsCrouching ? CrouchSpeed : Controller.WalkSpeed;

			if (Controller.IsSlowed)
			{
				targetSpeed *= Controller.GetSlowSpeedMultiplier();
			}

			if (Controller.PickedUpObject != null)
			{
				targetSpeed *= HoldingWalkSpeedRatio;
			}

			if (Controller.Sprinting)
			{
				targetSpeed *= SprintMultiplier;
			}

			Vector3 targetVelocity = Controller.Input.WorldSpaceInput;

			// Some jump types override the input or the speed before the surface multiplier is
			// applied.
			switch (Controller.JumpType)
			{
				case PlayerJumpType.WallLedgeJump:
					targetVelocity = Vector3.zero;
					break;
				case PlayerJumpType.ClimbHorizontal:
					targetSpeed = Time.time < Controller.LastJump + ClimbHorizontalJumpBoostDuration ? Controller.ClimbHorizontalJumpSpeed : Controller.WalkSpeed;
					break;
				case PlayerJumpType.ClimbingWall:
					targetSpeed = Controller.WallJumpXZSpeed;
					break;
				case PlayerJumpType.AirStunJump:
					targetVelocity = Vector3.zero;
					break;
				case PlayerJumpType.BurrowJump:

					Vector3 velocity = Controller.BurrowExitJumpInitialVelocity;
					velocity.y = 0.0f;
					// The dot of the input with the facing, times the input length, is clamped to
					// [0.6, 1]. With no input the result is 0.6, so the speed is at least 60% of
					// the burrow exit's horizontal speed.
					float dirMagnitude = Mathf.Clamp(Vector3.Dot(Controller.Input.WorldSpaceInput, transform.forward) * Controller.Input.WorldSpaceInput.magnitude ,0.6f ,1.0f);
					targetSpeed = velocity.magnitude * dirMagnitude;
					break;

				default:
					break;
			}

			targetSpeed *= surfaceSettings.SpeedMultiplier;

			if (_jumpedOffSlope && !Controller.OnFlatGround ||
				(Controller.TouchingGround && !Controller.OnFlatGround))
			{
				// The dot of the slope normal with the input, plus 0.25, clamped to [0, 1],
				// shrinks input that points against the normal. For example, a dot of -0.5 clamps
				// to 0, so at full strength that input is removed.
				float dot = Mathf.Clamp01(Vector3.Dot(_slopeNormal, targetVelocity) + 0.25f);
				targetVelocity = Vector3.Lerp(targetVelocity, targetVelocity * dot, _lastJumpSlopeStrength);

				_slopeStrengthVelocity += SlopeStrengthAcceleration * Time.deltaTime;
				_slopeStrength = Mathf.Min(_slopeStrength + _slopeStrengthVelocity * Time.deltaTime, MaximumSlopeStrength);
			}

			// A ForcedJump follows the controller's TargetVelocity direction instead of the input.
			Vector3 velocityTarget = (Controller.JumpType == PlayerJumpType.ForcedJump ? Controller.TargetVelocity.normalized : targetVelocity) * targetSpeed;
			velocityTarget.y = 0.0f;
            
			// An acceleration multiplier of 0.5 or less counts as sliding and uses the air branch
			// even on ground. For example, 0.3 gives a slippage of 0.7.
			float _surfaceSpeedMultiplier = surfaceSettings.AccelerationMultiplier;
			float slippage = 1f - _surfaceSpeedMultiplier;
			bool isSliding = slippage >= 0.5f;

			if (isSliding || Controller.MoveState != PlayerMoveState.Grounded)
			{
				bool shouldApplyMovement = true;
				bool useTargetVelocity = true;
				// True when the input length is below 0.5. A PlatformBounce with such small input
				// skips steering and keeps its momentum.
				bool inputMagAboveZero = targetVelocity.sqrMagnitude < 0.25f;

				switch(Controller.JumpType)
				{
				// For JumpLedgeForceDuration after a grab, the player is pulled to the anchored
				// point at up to WalkSpeed on each axis. For example, with a walk speed of 6 and
				// the target 0.5 m higher, the vertical speed is 3.
				case PlayerJumpType.LedgeJump:
					if(Time.time < LastLedgeJump + JumpLedgeForceDuration && _jumpLedgeAnchor != null)
					{
						shouldApplyMovement = false;
						useTargetVelocity = false;

						Vector3 v = Controller.Velocity;
						float newYVel = v.y;

						var targetPos = _jumpLedgeAnchor.TransformPoint(_jumpLedgeLocalPosition);
						var dif = targetPos - transform.position;
						
						newYVel = Mathf.Clamp(dif.y * Controller.WalkSpeed, -Controller.WalkSpeed, Controller.WalkSpeed);
						dif.y = 0;

						v = Vector3.ClampMagnitude(dif * Controller.WalkSpeed, Controller.WalkSpeed);
						
						Controller.SetXZVelocity(v);
						Controller.SetTargetVelocity(v);
						
						v.y = newYVel;
						Controller.Velocity = v;
					}
					break;
				// A WallLedgeJump keeps the controller's projected velocity unchanged.
				case PlayerJumpType.WallLedgeJump:
					shouldApplyMovement = false;
					useTargetVelocity = false;

					Vector3 wlv = Controller.GetCurrentProjectedVelocity();
					Controller.Velocity = wlv;
					Controller.SetXZVelocity(wlv);
					Controller.SetTargetXZVelocity(wlv);

					break;
				case PlayerJumpType.PlatformBounce:

					if (inputMagAboveZero)
					{
						shouldApplyMovement = false;
					}

					break;
				case PlayerJumpType.ClimbUp:
					break;
				case PlayerJumpType.ClimbHorizontal:
					break;
				case PlayerJumpType.ClimbDown:
					if (Time.time < Controller.LastJump + ClimbDownNoZInputDuration)
					{
						velocityTarget.z = 0;
					}
					break;
				case PlayerJumpType.AirStunJump:
					{
						// Flies straight at the stun target at AirJumpSpeed. Without a target, the
						// regular velocity target is kept.
						velocityTarget = Controller.AirStunTarget != null ? (Vector3.Normalize(Controller.AirStunTarget.transform.position - transform.position) * Controller.AirJumpSpeed) : velocityTarget;
						useTargetVelocity = false;
					}
					break;
				// Walking off an edge without jumping skips the clamp to target speed further
				// down.
				case PlayerJumpType.None:
						useTargetVelocity = false;
					break;

				case PlayerJumpType.BurrowJump:
					break;
				}
				
				Vector3 airDashTargetVelocity = Vector3.zero;
				bool isTargetingObject = false;
				bool isTargetClose = false;

				// Targeting runs only while falling with a sensor assigned.
				if (_defaultTargetingSensor != null && Controller.MoveState == PlayerMoveState.InAir && Controller.Velocity.y < 0)
				{
					_defaultTargetingSensor.Sense(Controller.Input.WorldSpaceInput);

					if (_defaultTargetingSensor.BestTarget != null)
					{
						var dif = _defaultTargetingSensor.BestLandingPoint - transform.position;
						dif.y = 0.0f;
						isTargetClose = dif.sqrMagnitude < TargetingCloseDistance * TargetingCloseDistance;

						// The steering speed grows linearly to 10 at 0.5 m away and stays at 10
						// beyond. For example, 0.25 m away gives 5.
						airDashTargetVelocity = Vector3.ClampMagnitude(dif, 0.5f) / 0.5f * TargetingSpeed;
						isTargetingObject = true;
						if (isTargetClose)
						{
							Controller.MovePosition(Controller.transform.position + airDashTargetVelocity * Time.deltaTime, true);
						}
					}
				}

				#region Gravity Modifier

				// Any gravity modifier is cleared each air frame unless burrow diving.
				if (!Controller.IsBurrowDiving)
				{
					Controller.ClearGravityModifier();
				}

				#endregion

				if (!Controller.Input.InputEnabled)
				{
					shouldApplyMovement = false;
				}

				#region Move

				if (shouldApplyMovement)
				{
					if (!Controller.IsBurrowDiving)
					{
						// Compared with the squared input magnitude, so the threshold corresponds
						// to an input length of about 0.86.
						float inputThreshold = 0.74f;

						if (Controller.JumpType == PlayerJumpType.BurrowJump)
						{
							if (Controller.Input.WorldSpaceInput.sqrMagnitude > inputThreshold) //if you're slapping around with the analog stick, you're not intending to move like a bullet
							{
								velocityTarget = Controller.Input.WorldSpaceInput * targetSpeed;
							}
							else
							{
								velocityTarget = transform.forward * targetSpeed;
							}
						}
						else if (Controller.ActionState == PlayerActionState.TailSwipe)
						{
							if (Controller.Input.HasNonMinimalMovementInput())
							{
								velocityTarget = Controller.Input.WorldSpaceInput * Controller.AirTailSwipeSpeed;
							}
							else
							{
								velocityTarget = Vector3.zero;
							}
						}

						Vector3 targetVelocityWithSharpness;

						// A falling burrow exit with little input keeps its current velocity, so
						// gravity shapes the arc.
						if (Controller.Input.WorldSpaceInput.sqrMagnitude < inputThreshold && Controller.BurrowExitJumpFalling)
						{
							//no-sharpness burrow diving, arc out thanks to gravity
							targetVelocityWithSharpness = Controller.Velocity;
							velocityTarget = Controller.Velocity;
						}
						else
						{
							// The input is not normalized here, so this dot shrinks with a partial
							// stick.
							var angleBetween = Vector3.Dot(Controller.Input.WorldSpaceInput, Controller.LocalVelocity.normalized);
							var sharp = Controller.Input.HasNonMinimalMovementInput() && angleBetween < _airSharpTurnDot;
							var sharpness = sharp ? _airSharpnessHigh : _airSharpnessNormal;

							if (Controller.ActionState == PlayerActionState.TailSwipe)
							{
								sharpness = _airSharpnessTailSwipe;
							}

							var velocity = Controller.LocalVelocity;
							velocity.y = 0;
							
							// The step allowed by MoveTowards is a speed change, not a fraction.
							// For example, sharpness 24 at 60 frames per second allows about 0.33
							// units/s of change per frame.
							targetVelocityWithSharpness = Vector3.MoveTowards(velocity, velocityTarget, 1f - Mathf.Exp(-sharpness * Time.deltaTime));
						}

						if (_jumpedOffSlope && Controller.MoveState == PlayerMoveState.InAir)
						{
							Controller.SetTargetXZVelocity(Controller.Input.WorldSpaceInput);
						}
						else
						{
							Controller.SetTargetXZVelocity(velocityTarget);
						}

						if (isTargetingObject)
						{
							targetVelocityWithSharpness = Vector3.MoveTowards(targetVelocityWithSharpness, airDashTargetVelocity, TargetingAcceleration * Time.deltaTime);
						}

						Controller.SetXZVelocity(targetVelocityWithSharpness);
					}
				}

				// Caps the current horizontal speed at targetSpeed, except during a BurrowJump,
				// which may exceed the walk speed.
				if (useTargetVelocity)
				{
					if (Controller.JumpType != PlayerJumpType.BurrowJump) //for when shooting out, don't clamp back to regular walk speed
					{
						velocityTarget = Vector3.ClampMagnitude(Controller.LocalVelocity, targetSpeed);

						if (isTargetingObject)
						{
							velocityTarget = Vector3.MoveTowards(velocityTarget, airDashTargetVelocity, TargetingAcceleration * Time.deltaTime);
						}
						
						Controller.SetXZVelocity(velocityTarget);
					}
				}

				#endregion

				// Any frame in this branch makes the next ground frame count as a landing.
				_wasGrounded = false;
			}
			else
			{
				if (_wasGrounded)
				{
					Controller.ClearGravityModifier();

					// Surfaces with Bounciness above 1 bounce at the minimum speed when the recent
					// lowest vertical velocity is below it.
					if (surfaceSettings.Bounciness > 1.0f)
					{
						float bounceSpeed = Controller.LowestRecentYVelocity;

						if (bounceSpeed < MinimumBounceSpeedThreshold)
						{
							Controller.BounceOffSurface(Vector3.up * MinimumBounceSpeedThreshold, false);
						}
					}

					// If we are currently quickturning and we are within our quickturn timer window..
					if (_isQuickTurning && Time.time <= _quickTurnTime + _quickTurnTimer)
					{
						// Player isn't actively boosting, or they are pressing a direction 
						// that's too different from the quickturn vector - cancel quickturn boosting.
						if (!Controller.Input.HasNonMinimalMovementInput() ||
							Vector3.Dot(Controller.Input.WorldSpaceInput.normalized, _quickTurnVelocity.normalized) <
							_quickTurnDotProdValueToDropSpeed)
						{
							// Without supporting input, the quick turn ends without its reversed
							// velocity once the window closes.
							_useQuickTurnVelocity = false;
						}
						// Otherwise, player is pressing a direction that is similar, so we can quickturn in it.
						else
						{
							_useQuickTurnVelocity = true;
						}

						// We are quickturning, have the visual character keep facing forwards to sell the effect
						// of their feet kicking out to start off their boost.
						Controller.VisualController.SetLookForward(transform.forward);

						// Don't let character keep moving during the boost start, set velocity 0.
						targetSpeed = 0.0f;
						// Holding zero speed during the window lets the kick-off animation play
						// before the boost.
						velocityTarget = Vector3.zero;
					}

					// We are past the window for quickboosting, cancel out of doing it and make sure our velocity is set back.
					else if (_isQuickTurning)
					{
						// We've been pressing direction still, keep our velocity the same as when we started our quickturn.
						if (_useQuickTurnVelocity)
						{
							// Resumes at the stored reversed velocity. The early return leaves
							// blending and the visual flags to the next call.
							Speed = _quickTurnVelocity.magnitude;
							velocityTarget = _quickTurnVelocity;
							Controller.SetTargetXZVelocity(velocityTarget);
							Controller.SetXZVelocity(velocityTarget);
							Controller.VisualController.SetLookForward(_quickTurnVelocity);
							_quickTurnVelocity = Vector3.zero;
							_useQuickTurnVelocity = false;
							
							Controller.VisualController.SetAnimTrigger("QuickTurn");
							_lastQuickTurnEndTime = Time.time;
							
							return false;
						}

						// Cancel quickturn and continue on our way.
						else
						{
							CancelQuickTurn();
						}
					}
				}
				else
				{
					// This is the landing frame, because _wasGrounded is false.
					var inputMagnitude = Controller.Input.WorldSpaceInput.magnitude;
					if (inputMagnitude > MinMagnitudeForLocalVelocityToBeValidDirection)
					{
						// For example, input at 60 degrees to the velocity halves the target
						// speed.
						targetSpeed *= Vector3.Dot(Controller.Input.WorldSpaceInput.normalized, Controller.LocalVelocity.normalized);
					}
					else
					{
						targetSpeed = 0.0f;
					}
					
					if (surfaceSettings.Bounciness > 0.0f)
					{
						float bounceSpeed = Controller.LowestRecentYVelocity;
						// The bounce speed is the recent lowest vertical velocity times
						// -Bounciness. For example, -10 on a surface with Bounciness 0.5 gives 5.
						// That meets the threshold of 4 and is capped at the speed of a normal
						// jump.
						bounceSpeed *= -surfaceSettings.Bounciness;

						if (bounceSpeed < MinimumBounceSpeedThreshold && surfaceSettings.Bounciness > 1.0f)
						{
							bounceSpeed = MinimumBounceSpeedThreshold;
						}

						if (bounceSpeed >= MinimumBounceSpeedThreshold)
						{
							bounceSpeed = Mathf.Min(bounceSpeed, PlayerController.CalculateJumpSpeed(Controller.NormalJumpHeight));
							Controller.BounceOffSurface(Vector3.up * bounceSpeed, false);
						}
					}
				}


				// Without input, the target direction stays the current facing.
				Quaternion targetDirection = Quaternion.LookRotation(transform.forward);

				var inputWorldMagnitude = Controller.Input.WorldSpaceInput.sqrMagnitude;
				// Cosine between the current horizontal motion and the input, used by the turn
				// boost, the quick turn and the stop checks below.
				var dot = Vector3.Dot(Controller.GetXZVelocity().normalized, Controller.Input.WorldSpaceInput.normalized);
				
				#region Automated XZ input

				// In levels with automated XZ input, releasing the stick neither zeroes the target
				// speed nor starts a skid.
				var automatedXZInput = GameConfiguration.Instance.ActiveLevelSettings != null && 
				                       GameConfiguration.Instance.ActiveLevelSettings.UseAutomatedXzInput;

				#endregion

				if (inputWorldMagnitude > 0.0f)
				{
					
					targetDirection = Quaternion.LookRotation(Controller.Input.WorldSpaceInput);
					// A boost starts on a turn with a dot below 0.44, at a speed of 8 or more,
					// with an input of at least 0.98, outside the quick-turn cooldown. It ends
					// when those conditions lapse or after 0.25 s.
					bool shouldStopTurnBoosting = Controller.Velocity.magnitude < _minSpeedToAllowTurnBoost || Controller.Input.WorldSpaceInput.magnitude < _minInputMagnitudeToAllowTurnBoost;
					bool shouldStopTurnBoostingDueToQuickturn = _isQuickTurning || Time.time <= _quickTurnTime + _turnBoostCooldownAfterQuickturn;

					bool shouldBeSharpTurning = dot < _turnDotMinToCheckForTurnBoost;
					if (shouldBeSharpTurning && !shouldStopTurnBoostingDueToQuickturn && !shouldStopTurnBoosting)
					{
						_isSharpTurningBoostMultiplier = _turnBoostMultiplierMax;
						_boostTime = Time.time;
						_sharpTurning = true;
					}
					else if (_sharpTurning)
					{
						if (shouldStopTurnBoostingDueToQuickturn || shouldStopTurnBoosting || Time.time > _boostTime + _boostDuration)
						{
							_sharpTurning = false;
							_isSharpTurningBoostMultiplier = 1.0f;
						}
					}

					// Check to be starting a quickturn - we want to do this on the same frame the player hits XZ direction, so
					// we look for a hard turn, and if that's true, and all the other conditions are met, we spawn the effect.
					if (!_isQuickTurning)
					{
						// A quick turn needs ground, no action, a speed above 7, the cooldown
						// elapsed, a grounded previous frame, level ground and no ledge grab.
						bool checkQuickTurn = Controller.MoveState == PlayerMoveState.Grounded;
						checkQuickTurn &= Controller.ActionState == PlayerActionState.None;

						if (checkQuickTurn)
						{
							if (Controller.GetXZVelocity().magnitude > QuickStopSpeedThreshold &&
							    Time.time > _lastQuickTurnEndTime + _quickTurnCooldown &&
							    _wasGrounded &&
							    Controller.GroundTracker.OnLevelGround && 
							    !Controller.IsLedgeGrabbing)
							{
								if (dot <= _sharpTurnDot || Mathf.Abs(velocityTarget.magnitude) <= _quickTurnTargetVelocityThreshold)
								{
									Controller.VisualController.SetAnimBool("QuickTurn", false);
									
									
									if (!IsSkidding && !_wasSkidding)
									{
										StartCoroutine(Controller.Input.RumbleForSeconds(_quickStopRumbleIntensity, _quickStopRumbleDuration));
								        Controller.VisualController.SetAnimTrigger("QuickStop");
									}
								
									// Stores the reversed velocity, scaled by 1.25, to resume
									// after the window. For example, 8 units/s becomes 10 in the
									// opposite direction. The current horizontal motion is then
									// stopped.
									_quickTurnVelocity = -Controller.Velocity * _quickTurnSpeedReductionFactor;
									_quickTurnTime = Time.time;

									_isQuickTurning = true;

									Controller.SetXZVelocity(Vector3.zero);
									targetSpeed = 0.0f;
								}
							}
						}
					}

					_wasGrounded = true;

					// You should have quicker speed reduction on tougher turns
					if (!_isQuickTurning && Controller.OnFlatGround && !IsSkidding)
					{
						// Applied only outside quick turns and skids on flat ground, so partial or
						// jittery input lowers the speed.
						targetSpeed *= _inputMagnitudeIntoTargetSpeedReduction.AnimCurve.Evaluate(targetVelocity.magnitude);
						float speedReduction = _inputVolatilityIntoSpeedReduction.AnimCurve.Evaluate(Controller.Input.InputVolatility);
						targetSpeed *= speedReduction;
					}


					if (Controller.ActionState == PlayerActionState.TailSwipe)
					{
						// The lunge runs at 6.8 times the input magnitude, then at 3.0 times it
						// for 0.04 s, then stops. For example, on combo 2 with full input that is
						// 6.8 until 0.14 s and 3.0 until 0.18 s.
						float lungeDuration = (Controller.AttackController.TailSwipeCombo == 2
							? _tailSwipeLungeDurationLong
							: _tailSwipeLungeDurationShort);

						if (Time.time < Controller.AttackController.TailSwipeTime + lungeDuration)
						{
							if (!_tailSwipeLungeBegan)
							{
								_tailSwipeLungeBegan = true;
								_tailSwipeLungeDirection = Controller.Input.WorldSpaceInput;
								Controller.VisualController.SetLookForward(_tailSwipeLungeDirection);

								// Damping the camera offset while you are forward lunging makes the game feel more snappy.
								CameraManager.Instance.FreeLookCameraModifier.ApplyTranslationalDampingOverride(_tailSwipeCameraDamping, _tailSwipeCameraDampingTime, Vector3.one);
							}

							targetSpeed = _tailSwipeLungeFullSpeed * targetVelocity.magnitude;
						}
						else if (Time.time <
						         Controller.AttackController.TailSwipeTime + lungeDuration +
						         _tailSwipeLungeDecelerationDuration)
						{
							targetSpeed = _tailSwipeLungeSlowSpeed * targetVelocity.magnitude;
						}
						else
						{
							_tailSwipeLungeBegan = false;
							targetSpeed = 0.0f;
						}

						targetDirection = Quaternion.LookRotation(Controller.Input.WorldSpaceInput);
						Controller.SetXZVelocity(targetDirection * Vector3.forward * targetSpeed);
					}
					else if (_wasTailSwipingLastFrame)
					{
						// Reset camera settings to normal
						CameraManager.Instance.FreeLookCameraModifier.RemoveTranslationalDampingOverride();
						// On the first frame after a swipe, restarts at 60% of the walk speed
						// times the input magnitude.
						targetSpeed = Controller.Input.WorldSpaceInput.magnitude * Controller.WalkSpeed * _tailSwipeExitSpeedRatio;
						Controller.SetXZVelocity(targetDirection * Vector3.forward * targetSpeed);
					}
				}
				else if (!automatedXZInput)
				{
					targetSpeed = 0.0f;

					if (!_isQuickTurning && !IsSkidding && !_wasSkidding)
					{
						// Releasing the stick above the quick-stop speed, with no action, starts a
						// skid. The _wasSkidding check stops a new skid from retriggering during
						// one already running.
						if (Controller.LocalVelocity.magnitude > QuickStopSpeedThreshold &&
						    Controller.ActionState == PlayerActionState.None)
						{
							SkidBeginTime = Time.time;
							SkidBeginSpeed = Speed;
							Controller.VisualController.SetAnimTrigger("QuickStop");
							targetSpeed = 0.0f;
                            _wasSkidding = true;
                            StartCoroutine(Controller.Input.RumbleForSeconds(_quickStopRumbleIntensity, _quickStopRumbleDuration));
						}
					}
				}

				
				// Damping rises with speed and has a floor of 0.05. For example, a speed of 6 with
				// a 0.02 step gives 1 - e^-0.6, about 0.45.
				float targetDamping = Mathf.Lerp(0f, 1f, 1f - Mathf.Exp(-Controller.LocalVelocity.magnitude * 5f * PlayerMovementFixedDeltaTime));
				// Mimimum 5% of original movement damping happening.
				targetDamping = Mathf.Clamp(targetDamping, 0.05f, 1.0f);

				targetSpeed *= _isSharpTurningBoostMultiplier;


				// During a skid the target speed is held at zero. For 0.2 s after the skid began,
				// strong input fixes the damping at 0.5.
				if (IsSkidding)
				{
					targetSpeed = 0.0f;
					_wasSkidding = true;
				}
				else
				{
					if (_wasSkidding)
					{
						_wasSkidding = false;
					}

					if (Time.time - SkidBeginTime < 0.2f)
					{
						if (Controller.Input.WorldSpaceInput.magnitude > 0.6f)
						{
							targetDamping = 0.5f;
						}
					}
				}

				// Consumes the ledge-exit flag once. For example, a LedgeExitSpeed of 5 with full
				// input sets the horizontal speed to 5 along the input.
				if (_justExitedLedgeGrab)
				{
					_justExitedLedgeGrab = false;
					targetSpeed = LedgeExitSpeed * inputWorldMagnitude;
					Controller.SetXZVelocity(targetSpeed * Controller.Input.WorldSpaceInput);
				}

				if(PlayerController.LogPlayerMovementStats)
				{
					DebugPlayful.LogError("targetSpeed: " + targetSpeed);
					DebugPlayful.LogError("inputMag: " + inputWorldMagnitude);
				}
				
				targetSpeed = Mathf.Min(targetSpeed, _maxTargetSpeed);
				
				// The final target points along the input direction, or along the facing when
				// there is no input.
				velocityTarget = targetDirection * Vector3.forward * targetSpeed;

				// Above 5.5 the velocity is slerped toward the target. Below that, a sharp
				// reversal or a zero target stops at once, and otherwise the velocity is slerped
				// with the medium or low sharpness.
				if (Controller.LocalVelocity.magnitude > _mediumSpeed)
				{
					float t = 1 - Mathf.Exp(-_groundSharpnessAtHighSpeed * targetDamping * PlayerMovementFixedDeltaTime);
					Controller.SetXZVelocity(Vector3.Slerp(Controller.LocalVelocity, velocityTarget, t));
				}
				else if ((inputWorldMagnitude > Mathf.Epsilon && dot <= _sharpTurnDot) || velocityTarget.magnitude == 0)
				{
					if(PlayerController.LogPlayerMovementStats)
					{
						DebugPlayful.LogError("Stopping");
					}
					Controller.SetXZVelocity(Vector3.zero);
				}
				else
				{
					var sharpness = Controller.LocalVelocity.magnitude > _lowSpeed ? _groundSharpnessAtMediumSpeed : _groundSharpnessAtLowSpeed;
					// Wall contact doubles the damping, so the velocity turns toward the target
					// faster.
					var t = 1 - Mathf.Exp(-sharpness * (Controller.GroundTracker.IsContactingWall ? targetDamping * 2f : targetDamping) * PlayerMovementFixedDeltaTime);

					if(PlayerController.LogPlayerMovementStats)
					{
						DebugPlayful.LogError("sharpness: " + sharpness);
						DebugPlayful.LogError("Slerp(t): " + t);
						DebugPlayful.LogError("Controller.LocalVelocity: " + Controller.LocalVelocity);
						DebugPlayful.LogError("targetVelocity: " + Controller.LocalVelocity);
					}

					var slerpAmt = Vector3.Slerp(Controller.LocalVelocity, velocityTarget, t);
					
					Controller.SetXZVelocity(slerpAmt);
				}

				Controller.SetTargetXZVelocity(velocityTarget);

				// Lets the next call detect the end of a tail swipe and restore the camera and
				// speed.
				_wasTailSwipingLastFrame = Controller.ActionState == PlayerActionState.TailSwipe;
			}

			// Mirrors the quick-turn and skid state to the visual controller on every call that
			// reaches here.
			Controller.VisualController.IsQuickTurning = _isQuickTurning;
			Controller.VisualController.IsSkidding = IsSkidding;

			if(PlayerController.LogPlayerMovementStats)
			{
				DebugPlayful.LogError("ApplyMotor Done");
			}
			return false;
		}

		#endregion
	}
}
