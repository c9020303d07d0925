/*
 * Runs the player character. Awake and Start set up the singleton, the lock managers, the ground
 * tracker, the event handlers and the input and position locks. FadeInRoutine later releases those
 * locks. Each Update checks the locks, lets the active motor read input, and then calls
 * MovePlayer. MovePlayer runs CheckGrounded, handles falls below the level's death height, applies
 * gravity, knockback and axis locks, and moves the collider with step-up and tunnelling
 * correction. Three layered states drive behaviour: ControllerState picks the PlayerMotor from
 * _motorMap, MoveState tracks ground contact, and ActionState covers stomps and swipes. Each
 * change is broadcast as an event that can be cancelled, and all jumps funnel through
 * JumpWithVelocity.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;
using Cinemachine;
using Playful.Events;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.Unity.Bink;
using Playful.Unity.Entities;
using Playful.Unity.Physics;
using Playful.Unity.Utility;
using Playful.Unity.Audio;
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.DemoSpecial;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Npc.Companion;
using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.StatTracking;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Utilities;
using Playful.SuperLucky.WorldMap;

using Debug = UnityEngine.Debug;

namespace Playful.SuperLucky.Gameplay.Player
{
	using Camera = UnityEngine.Camera;
	using Object = UnityEngine.Object;
	using Physics = UnityEngine.Physics;

	/// <summary>
	/// Unity component for the player character, implementing IPlayer and IMovable. The PlayerMotor
	/// components registered with AddMotor do the movement for each state. This class owns the
	/// shared Velocity, ground, lock and jump bookkeeping that those motors and other systems read
	/// and change, and it routes death, respawn and scene reloads.
	/// </summary>
	public class PlayerController : Element, IPlayer, IMovable
	{
		/// <summary>
		/// Static value written only by OnBounceInteraction, when a bounce asks the camera to wait
		/// until the player is grounded below a height.
		/// PlayerExistsAndNotGroundedBeneathCameraResetThreshold compares the player's Y against
		/// it.
		/// </summary>
		public static float GroundedYCameraResetThreshold;
		/// <summary>
		/// Update sets this back to true once the burrow button is up and no dive is running, so a
		/// dive needs a fresh button press.
		/// </summary>
		[HideInInspector]
		public bool DivePrimed = false;

		/// <summary>
		/// Set by TryToFixTunneling when the upward probe hits a collider that has a Rigidbody. It
		/// stays set until MoveColliderAndFixTunneling sees a move that ended where expected.
		/// </summary>
		private bool TunnelingHitByRigidBody = false;

		public const string PlayerCreatedEvent = "player_created";
		public const string PlayerDeathEvent = "player_died";

		/// <summary>
		/// Warp with groundPlayer starts its ray this far above the target and casts
		/// GroundingTraceDistance downward. Ground up to 2 units below the target is therefore
		/// found.
		/// </summary>
		private const float GroundingTraceUpOffset = 1f;
		private const float GroundingTraceDistance = 3f;
		/// <summary>
		/// Crouch scale passed to SetColliderHeight. For example, a collider first 2 units tall
		/// becomes 1.2 units tall, and its centre drops by 0.4 so the feet stay put.
		/// </summary>
		public const float BodyColliderCrouchScale = 0.6f;
		/// <summary>
		/// Step constants used by MovePosition. The probe starts StepHorizontalOffsetCheck ahead of
		/// the player and StepHeight up, and casts down StepHeight. A hit counts as a step top only
		/// when its normal's Y is at least MinimumStepYNormal. After the lift, the target height is
		/// set InsetFromStepHitPoint below the step top.
		/// </summary>
		public const float StepHeight = 0.75f;
		public const float MinimumStepYNormal = 0.7f;
		public const float StepHorizontalOffsetCheck = 0.75f;
		public const float InsetFromStepHitPoint = 0.25f;
		public const float SlopeFallNormal = 0.6f;
		public const float SlopeStuckThreshold = 0.015f;
		public const float MinDurationForBeingStuck = 0.15f;
		/// <summary>
		/// Full-strength knockback values used by RepelFrom. The push speed starts at 9 and falls
		/// linearly to 0 over 0.6 s. It stops early once the player is more than 1.5 + 1 units from
		/// the repel point.
		/// </summary>
		public const float KnockbackPushDuration = 0.6f;
		public const float KnockbackPushSpeed = 9f;
		public const float KnockbackPushDistance = 1.5f;
		/// <summary>
		/// Pause in FadeInRoutine between choosing the spawn position and starting to reveal the
		/// level.
		/// </summary>
		public const float WaitDurationBeforeLevelFadeIn = 0.25f;
		public const float WaitDurationBeforeInputAfterFall = 1f;

		private static PlayerController _prefabReference;

		/// <summary>
		/// Returns the live Instance, so it is null before Awake and after OnDestroy.
		/// </summary>
		public static PlayerController PrefabReference => Instance;

		/// <summary>
		/// Only the Dead controller state counts here. IsDead also returns true during a
		/// fall-respawn sequence.
		/// </summary>
		public static bool IsPlayerDeadForReals()
		{
			return Instance != null && Instance.ControllerState == PlayerControllerState.Dead;
		}

		/// <summary>
		/// Uses the animator's transform when the visual controller and its Animator exist, and
		/// otherwise the controller's own transform.
		/// </summary>
		public Vector3 AnimatorPosition
		{
			get
			{
				if (VisualController != null && VisualController.Animator != null)
				{
					return VisualController.Animator.transform.position;
				}

				return transform.position;
			}
		}


		/// <summary>
		/// Assigned in Awake and cleared in OnDestroy. If two controllers ever wake, the one that
		/// woke last is the one returned.
		/// </summary>
		public static PlayerController Instance { get; private set; }
		/// <summary>
		/// Written by every CalculateJumpSpeed call. It holds the most recently computed speed,
		/// even when the jump that asked for it was later cancelled.
		/// </summary>
		public static float LastJumpSpeed { get; set; }

		/// <summary>
		/// Event name to override respawn behavior. Set this event name to replace the respawn event.
		/// </summary>
		public static string OverrideRespawnEvent { get; set; }

		/// <summary>
		/// Captured at the start of each MovePlayer call that has a positive deltaTime, before
		/// grounding or movement run.
		/// </summary>
		public Vector3 LastPlayerPosition { get; private set; }

		/// <summary>
		/// A level setting that locks the XZ input axis always wins. Otherwise the temporary lock
		/// is refreshed with CheckLocks and then read. MovePlayer calls this every frame to decide
		/// whether to pin the position to an axis.
		/// </summary>
		public bool Use2DMovement()
		{
			if (GameConfiguration.Instance != null &&
				GameConfiguration.Instance.ActiveLevelSettings != null &&
				GameConfiguration.Instance.ActiveLevelSettings.UseXzInputAxisLock)
			{
				return true;
			}

			_temporary2DMovementLock.CheckLocks();
			return _temporary2DMovementLock.IsLocked;
		}

		/// <summary>
		/// Callback given to the temporary 2D ExistenceLock in Awake. Nothing needs to happen when
		/// that lock flips, because MovePlayer polls IsLocked directly.
		/// </summary>
		private void OnTemporary2DMovementLockChanged(bool state)
		{
		}

		/// <summary>
		/// Each call replaces the stored origin. With several sources holding the lock, MovePlayer
		/// projects the position onto the axis line through the most recently supplied origin.
		/// </summary>
		public void AddTemporary2DMovementLock(Component source, Vector3 origin)
		{
			_temporary2DMovementLock.AddLock(source);
			_temporary2DMovementOrigin = origin;
		}

		public void RemoveTemporary2DMovementLock(Component source)
		{
			_temporary2DMovementLock.RemoveLock(source);
		}

		public void ClearTemporary2DMovementLocks()
		{
			_temporary2DMovementLock.RemoveAllLocks();
		}

		public PlayerJumpType JumpType
		{
			get { return _jumpType; }
			set { _jumpType = value; }
		}

		/// <summary>
		/// Found with GetComponentInChildren in Start. Members such as OnActionStateChange,
		/// HandleContact and JumpWithVelocity read it without null checks, so they must not run
		/// before Start.
		/// </summary>
		[HideInInspector]
		public PlayerAttackController AttackController
		{
			get;
			private set;
		}

		public bool RotationLocked
		{
			get;
			set;
		}

		/// <summary>
		/// Cleared by each JumpWithVelocity call.
		/// </summary>
		public bool HasDonePartialJump { get; set; }
		/// <summary>
		/// These three are recorded together by SetJumpProjection. MovePlayer and DoubleJump use
		/// them to follow and extend the current jump arc.
		/// </summary>
		public Vector3 LastJumpPosition { get; private set; }
		public float LastJump { get; private set; }
		public float LastJumpHeight { get; private set; }

		public bool Sprinting { get; set; }

		/// <summary>
		/// Raised by ComboSingle and capped at Score.MaximumCombo. OnMoveStateChange resets it
		/// through ResetCombo whenever the player becomes Grounded.
		/// </summary>
		public int Combo { get; private set; }

		/// <summary>
		/// Floor for the horizontal scale DoubleJump applies when the input points against the
		/// current horizontal motion, so a reverse double jump keeps at least a quarter of its
		/// horizontal speed.
		/// </summary>
		private const float _minMultiplierDoubleJumpDot = 0.25f;

		/// <summary>
		/// Reads the static _gravityModifier. That value is shared by every PlayerController,
		/// starts at 1, and becomes _defaultGravityModifier the first time ClearGravityModifier
		/// runs, which each JumpWithVelocity call does.
		/// </summary>
		public float GravityModifier
		{
			get { return _gravityModifier; }
		}

		public float DefaultGravityModifier
		{
			get { return _defaultGravityModifier; }
		}

		ExistenceLock _temporary2DMovementLock;
		Vector3 _temporary2DMovementOrigin;

		public bool BurrowExitJumpFalling { get; private set; }

		public bool IsCrouching { get; private set; }

		/// <summary>
		/// Looked up with GetComponent on first use and cached; later calls reuse the cached
		/// component.
		/// </summary>
		public PlayerVisualController VisualController
		{
			get { return _visualController ?? (_visualController = GetComponent<PlayerVisualController>()); }
		}

		/// <summary>
		/// Requires the active motor's exact runtime type to be PlayerDefaultMotor, so a subclass
		/// of that motor reads as not ledge grabbing.
		/// </summary>
		public bool IsLedgeGrabbing
		{
			get { return ActiveMotor != null && ActiveMotor.GetType() == typeof (PlayerDefaultMotor) && GetComponent<PlayerDefaultMotor>().IsLedgeGrabbing; }
		}

		/// <summary>
		/// Returns -1 when there is no PlayerDefaultMotor. Otherwise it returns the seconds since
		/// that motor's LastLedgeJump.
		/// </summary>
		public float ElapsedLedgeGrabTime
		{
			get { return GetComponent<PlayerDefaultMotor>() == null ? -1f : Time.time - GetComponent<PlayerDefaultMotor>().LastLedgeJump; }
		}

		public float LedgeGrabDuration
		{
			get { return GetComponent<PlayerDefaultMotor>() == null ? -1f : GetComponent<PlayerDefaultMotor>().LedgeGrabDuration; }
		}

		public float LastSpawn { get; private set; }

		public Vector3 LastSpawnPosition { get; private set; }
		public bool HasSetLastSpawnPosition { get; private set; }

		public bool DoubleJumpUsed { get; set; }
		public bool SpinJumpUsed { get; private set; }

		public Vector3 LastGroundContactPosition { get; private set; }
		public float LastGroundContactOverrideTime { get; private set; }

		public Vector3 LastStableGroundPosition { get; private set; }

		public GroundCollisionTracker GroundTracker { get; set; }

		public DeathType CurrentDeathType { get; private set; }

		public DamageType LastDamageType { get; private set; }

		public NPCElement.EnemyType LastEnemyType { get; private set; }

		public bool IsBurrowBumping { get; set; }
		public bool DoBurrowBumpBackFlip { get; set; }
		public bool DoBurrowBumpPushBack { get; set; }

		public Vector3 Position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		/// <summary>
		/// Smallest vertical speed among the samples MovePlayer records in _yVelocity. Stale
		/// samples are cleared each frame, and _yVelocity is only created in Start.
		/// </summary>
		public float LowestRecentYVelocity
		{
			get
			{
				_yVelocity.GetLowestStat(out var lowestVelocity);
				return lowestVelocity;
			}
		}

		/// <summary>
		/// True once the current controller state was entered more than WasInStateThreshold seconds
		/// ago (0.1 s by default). OnControllerStateChange stamps that entry time.
		/// </summary>
		public bool HasBeenInStateForABit
		{
			get { return Time.time > _controllerStateEnterTime + WasInStateThreshold; }
		}

		public PlayerActionState ActionState
		{
			get { return _actionState; }

			// The entry time is stamped before the change event is sent, so it moves even when a
			// handler cancels the change. The local event goes out first and may cancel it.
			// OnActionStateChange then runs while _actionState still holds the old value, which it
			// compares against. After that the global event is sent and the new value is stored.
			set
			{
				if (_actionState != value)
				{
					_actionStateEnterTime = Time.time;

					var stateChange = new PlayerControllerActionStateChangeEvent(this, value);
					Events.SendEvent(stateChange);
					if (!stateChange.Canceled)
					{
						OnActionStateChange(value);
						GlobalEvents.Node.SendEvent(stateChange);
						_actionState = value;
					}
				}
			}
		}

		public PlayerControllerState ControllerState
		{
			get { return _controllerState; }
			// Rolling is sticky: once in it, only a request for NotRolling leaves it. Any other
			// state changes only when the new value differs, through ChangeState, whose event can
			// still cancel it.
			private set
			{
				if (_controllerState == PlayerControllerState.Rolling)
				{
					if (value == PlayerControllerState.NotRolling)
					{
						ChangeState(value);
					}
				}
				else if (_controllerState != value)
				{
					ChangeState(value);
				}
			}
		}

		public PlayerControllerState LastControllerState
		{
			get { return _lastControllerState; }
		}

		public bool IsBurrowing
		{
			get { return ControllerState == PlayerControllerState.Burrowing; }
		}

		public bool IsBurrowDiving
		{
			get { return ControllerState == PlayerControllerState.Diving; }
		}

		public bool WasBurrowDiving
		{
			// Also true on the one frame in which the controller left Diving, judged by the frame
			// count stamped in OnControllerStateChange.
			get { return ControllerState == PlayerControllerState.Diving || (LastControllerState == PlayerControllerState.Diving && _controllerStateEnterFrame == Time.frameCount); }
		}

		public float LastBurrowDive { get; set; }

		public bool IsInitialized
		{
			get { return VisualController != null && VisualController.IsInitialized; }
		}

		/// <summary>
		/// A held position lock blocks every move state except Locked. That keeps LockPosition's
		/// Locked state from being replaced while any owner holds the lock. The change event can
		/// cancel the switch. _lastMoveState keeps the previous value so MovementEnabled can
		/// restore it.
		/// </summary>
		private void SetMoveState(PlayerMoveState value)
		{
			if (_moveState == value)
			{
				return;
			}

			if (value != PlayerMoveState.Locked && _positionLockManager.IsLocked)
			{
				return;
			}

			var moveEvent = new PlayerMoveStateChangeEvent(this, value);
			Events.SendEvent(moveEvent);

			if (moveEvent.Canceled)
			{
				return;
			}

			_lastMoveState = _moveState;
			_moveState = value;
			OnMoveStateChange(value);
		}

		public PlayerMoveState MoveState
		{
			get { return _moveState; }
			private set
			{
				SetMoveState(value);
			}
		}

		public bool MovementEnabled
		{
			get { return _moveState != PlayerMoveState.Locked; }
			// Turning movement back on restores the move state that was active before locking.
			// SetMoveState refuses that restore while any position lock is held.
			set
			{
				if (value)
				{
					if (_moveState == PlayerMoveState.Locked)
					{
						MoveState = _lastMoveState;
					}
				}
				else if (_moveState != PlayerMoveState.Locked)
				{
					MoveState = PlayerMoveState.Locked;
				}
			}
		}

		public bool TouchingGround { get; private set; }
		public Vector3 SurfaceNormal { get; private set; }
		public Vector3 WallNormal { get; private set; }

		/// <summary>
		/// Player velocity in local frame of reference (assumes motor is running on Global XZ plane.
		/// </summary>
		public Vector3 LocalVelocity { get; private set; }

		public Vector3 GroundVelocity { get; private set; }

		/// <summary>
		/// Velocity that the character has inherited from the ground.
		/// </summary>
		public Vector3 InheritedVelocity { get; private set; }

		public Vector3 TargetVelocity { get; private set; }

		public Vector3 InputLockAxisPosition { get; set; }

		public CharacterHealth Health { get; private set; }

		public PickupController PickupController { get; private set; }

		public Transform PickedUpObject
		{
			get { return PickupController == null ? null : PickupController.PickedUpObject; }
		}

		public bool IsPickedUpNPC
		{
			get { return PickedUpObject.GetComponent<NPCElement>() != null; }
		}

		public PlayerInputManager Input
		{
			get;
			private set;
		}

		public bool PerformAlternateAction
		{
			get { return Input.AimPressed && _performAlternateAction; }
			set
			{
				_performAlternateAction = value;
			}
		}

		public bool HasLandedOnPole
		{
			get;
			private set;
		}

		public ClimbingPole ActivePole
		{
			get;
			private set;
		}

		public bool UnderExternalControl
		{
			// Destroyed overrides are pruned first. Any override that is still enabled counts, so
			// disabled overrides stay registered but have no effect.
			get
			{
				CleanControlOverrides();
				for (int i = 0; i < _controlOverrides.Count; i++)
				{
					if (_controlOverrides[i].enabled)
					{
						return true;
					}
				}

				return false;
			}
		}

		public int DefaultLayerMask { get; private set; }
		public int WarpToGroundLayerMask { get; private set; }

		/// <summary>
		/// Also true while FallRespawnSequence runs, which makes Update, HandleContact and
		/// OnBounceInteraction treat a falling player as dead until the warp completes.
		/// </summary>
		public bool IsDead
		{
			get { return (ControllerState == PlayerControllerState.Dead || _isDoingFallRespawnSequence); }
		}

		public bool OnFlatGround
		{
			get { return MoveState == PlayerMoveState.Grounded; }
		}

		public bool CanJump
		{
			// The grace period only helps when MoveState is not InAir, because that clause is also
			// required. The jump must be unused since the last landing (_hasNormalJump), no jump
			// may be in progress, and the player may not be burrowing or tail swiping.
			get
			{
				return JumpEnabled &&
					   _hasNormalJump &&
					   (MoveState == PlayerMoveState.Grounded || Time.time < GroundTracker.LastGroundContact + JumpGracePeriod) &&
					   (MovementEnabled && MoveState != PlayerMoveState.InAir) &&
					   JumpType == PlayerJumpType.None &&
					   ControllerState != PlayerControllerState.Burrowing &&
					   ActionState != PlayerActionState.TailSwipe;
			}
		}

		public bool StateOverridesGravity
		{
			get { return ActiveMotor != null && ActiveMotor.UseGravityOverride(); }
		}

		public bool UseAnimSpeedOverride
		{
			get { return ActiveMotor != null && ActiveMotor.UseAnimSpeedOverride(); }
		}

		public float AnimSpeedOverride
		{
			get { return ActiveMotor != null ? ActiveMotor.AnimSpeedOverride : 0f; }
		}

		private bool _frozen = false;

		public bool Frozen
		{
			get { return _frozen; }
			// Freezing takes a position lock owned by this component and zeroes the target
			// horizontal velocity. Unfreezing releases that same owner.
			set
			{
				if (_frozen != value)
				{
					_frozen = value;

					if (_frozen)
					{
						AddPositionLock(this);
						SetTargetXZVelocity(Vector3.zero);
					}
					else
					{
						RemovePositionLock(this);
					}
				}
			}
		}

		public float DefaultWalkSpeed { get; private set; }

		/// <summary>
		/// Knockback state written by RepelFrom and consumed frame by frame in MovePlayer.
		/// _repelPosition is the point the push moves away from. _knockbackReturnControlTime
		/// switches the push from replacing Velocity to adding to it.
		/// </summary>
		private bool _knockbackReturnControlTime = false;
		private float _knockbackEndTime;
		private float _currentKnockbackPushDistance;
		private float _currentKnockbackPushSpeed;
		private float _currentKnockbackPushDuration;
		private float _knockbackPushSpeed;
		private bool _knockbackWasInAir;
		private Vector3 _repelPosition;

		/// <summary>
		/// Slow effect written by SlowFor. IsSlowed and GetSlowSpeedMultiplier derive their results
		/// from these four values and the current time.
		/// </summary>
		private float _slowBeginTime;
		private float _slowDuration;
		private float _slowBeginRatio;
		private float _slowEndRatio;

		public bool IsSlowed
		{
			get { return Time.time <= _slowBeginTime + _slowDuration; }
		}

		public bool GroundedOrClimbing
		{
			// Counts any ground contact from the tracker, plus climbing, walking-wall and
			// burrowing states. Update uses it to refresh LastStableGroundPosition.
			get { return GroundTracker.OnAnyGround || ControllerState == PlayerControllerState.Climbing || ControllerState == PlayerControllerState.OnWalkingWall || IsBurrowing; }
		}

		public Transform HeadTransform { get; internal set; }

		public bool IsDoingFallRespawnSequence
		{
			get { return _isDoingFallRespawnSequence; }
		}

		private Behaviour TopControllerOverride
		{
			// Walks from the end of the list, so the most recently added enabled override wins.
			// GetControllerPosition reports its position, and CheckGrounded checks whether it is a
			// FoxHole.
			get
			{
				CleanControlOverrides();
				for (int i = _controlOverrides.Count - 1; i >= 0; i--)
				{
					if (_controlOverrides[i].enabled)
					{
						return _controlOverrides[i];
					}
				}

				return null;
			}
		}

		public bool HasInputLock
		{
			get { return _inputLockManager.IsLocked; }
		}

		/// <summary>
		/// True when the current surface is burrowable (see ShouldAutoburrow), even with no button
		/// held.
		/// </summary>
		public bool IsTryingToBurrow
		{
			get { return ShouldAutoburrow() || Input.BurrowPressed; }
		}

		public bool CanBeginBurrowDiving
		{
			// Only a falling player with no action, no held object and neither a DashJump nor a
			// BurrowBounce jump can dive. Once a BurrowBounce has run out and the player is
			// falling, diving stays blocked until ground is reached. PostBumpDiveDisableDuration
			// must also have passed since the last burrow bump, and BurrowDiveCooldown since the
			// last dive ended, unless ResetDiveCooldown was set by a bounce.
			get
			{
				return this.ControllerState == PlayerControllerState.Default
					   && this.ActionState == PlayerActionState.None
					   && this.Velocity.y < 0
					   && this.PickedUpObject == null
					   && this.JumpType != PlayerJumpType.DashJump
					   && this.JumpType != PlayerJumpType.BurrowBounce
					   && !(this.PreviousJumpType == PlayerJumpType.BurrowBounce && this.JumpType == PlayerJumpType.None && !this.GroundTracker.OnAnyGround && this.Velocity.y < 0)
					   && this.MoveState != PlayerMoveState.Grounded
					   && Time.time - this.LastBurrowBump > this.PostBumpDiveDisableDuration
					   && (Time.time - this.BurrowDiveEndTime > this.BurrowDiveCooldown || this.ResetDiveCooldown);
			}
		}

		public Transform GetTransform()
		{
			return this.transform;
		}

		private float _xzLockReleaseTime = 0;
		private Vector3 _xzLockDirection = Vector3.zero;

		/// <summary>
		/// Ends the lock from ApplyXzLock by moving its release time to now.
		/// </summary>
		public void ReleaseXzLock()
		{
			_xzLockReleaseTime = Time.time;
		}

		public bool IsGroundContactStable()
		{
			return GroundTracker.IsLastContactStable();
		}

		public void DebugMe()
		{
			_inputLockManager.DebugLocks();
			_positionLockManager.DebugLocks();
			CutsceneSequence.DebugActiveCutscenes();
		}

		/// <summary>
		/// Returns false when there is no main camera or no player. Standing on bouncy ground still
		/// counts as not grounded.
		/// </summary>
		public static bool PlayerExistsAndNotGrounded()
		{
			var cam = Camera.main;
			if (cam == null)
			{
				return false;
			}

			if (PlayerController.Instance == null)
			{
				return false;
			}

			if (PlayerController.Instance.GroundTracker.OnAnyGround && !PlayerController.Instance.GroundTracker.IsLastContactBouncy())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns true only when the last input is at least 1 second old. It returns false when
		/// the player or its input manager is missing.
		/// </summary>
		public static bool NoRecentInput()
		{
			if (PlayerController.Instance == null)
			{
				return false;
			}

			if (PlayerController.Instance.Input == null)
			{
				return false;
			}

			float minTimePlayerNotTouchingController = 1;

			if ((Time.time - PlayerController.Instance.Input.LastInputTime) < minTimePlayerNotTouchingController)
			{
				return false;
			}

			return true;
		}

		public static bool IsMotionReadyForInteract()
		{
			if (PlayerController.Instance == null)
			{
				return false;
			}

			return PlayerController.Instance.VisualController.CurrentAnimSpeed <= 0f && PlayerController.Instance.MoveState != PlayerMoveState.Locked;
		}

		/// <summary>
		/// Returns false only when the player is grounded on non-bouncy ground below
		/// GroundedYCameraResetThreshold. With a threshold of 10, grounded at Y 8 gives false, but
		/// grounded at Y 12 gives true.
		/// </summary>
		public static bool PlayerExistsAndNotGroundedBeneathCameraResetThreshold()
		{
			var cam = Camera.main;
			if (cam == null)
			{
				return false;
			}

			if (PlayerController.Instance == null)
			{
				return false;
			}

			if (PlayerController.Instance.GroundTracker.OnAnyGround)
			{
				if (PlayerController.Instance.transform.position.y < GroundedYCameraResetThreshold && !PlayerController.Instance.GroundTracker.IsLastContactBouncy())
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Until the release time, MovePlayer projects the horizontal velocity onto this direction
		/// and keeps the vertical part. The direction need not be normalised. A zero direction
		/// projects to zero and stops horizontal movement.
		/// </summary>
		public void ApplyXzLock(Vector3 direction, float duration)
		{
			_xzLockReleaseTime = Time.time + duration;
			_xzLockDirection = direction;
		}

		/// <summary>
		/// Interpolates from the begin ratio to the end ratio over the slow's duration. After
		/// SlowFor(2, 0.2, 1), one second in gives a ratio of 0.5 and a multiplier of 0.6. After
		/// the duration it stays at the end ratio.
		/// </summary>
		public float GetSlowSpeedMultiplier()
		{
			var slowTimeRatio = Mathf.Clamp01((Time.time - _slowBeginTime) / _slowDuration);
			return Mathf.Lerp(_slowBeginRatio, _slowEndRatio, slowTimeRatio);
		}

		public void SlowFor(float howLong, float beginRatio = 0f, float endRatio = 1f)
		{
			_slowBeginTime = Time.time;
			_slowDuration = howLong;
			_slowBeginRatio = beginRatio;
			_slowEndRatio = endRatio;
		}

		/// <summary>
		/// Turns on carryable modifiers. While they are on, Update applies the carryable's
		/// walk-speed, jump-height and jump permissions every frame.
		/// </summary>
		public void SetActiveCarryable(Carryable pickedUp)
		{
			_activeCarryable = pickedUp;
			_applyingCarryableModifiers = true;
			VisualController.SetAnimBool(VisualController.IsCarryableHeavy, pickedUp.IsHeavy, false);
		}

		/// <summary>
		/// Remembers the released carryable so that Update's one-time restore puts back only the
		/// values that this carryable changed.
		/// </summary>
		public void ReleaseActiveCarryable()
		{
			if (_activeCarryable != null)
			{
				_lastActiveCarryable = _activeCarryable;
			}

			_activeCarryable = null;
			VisualController.SetAnimBool(VisualController.IsCarryableHeavy, false, true);
		}

		/// <summary>
		/// ActionState still holds the old value here, because the setter stores the new one
		/// afterwards. Leaving an airborne tail swipe marks the swipe's hover as used up.
		/// MovePlayer then stops zeroing vertical speed, and slipping may resume. The flag clears
		/// again on landing, on starting to climb, or on a bounce.
		/// </summary>
		private void OnActionStateChange(PlayerActionState newState)
		{
			AttackController.OnActionStateChange(newState);
			if (newState == PlayerActionState.Stomping)
			{
				Velocity = LocalVelocity;
			}

			if (ActionState == PlayerActionState.TailSwipe && newState != PlayerActionState.TailSwipe && MoveState == PlayerMoveState.InAir)
			{
				//give the player a bit of "antigravity" so they have a fair chance to make it to the next platform
				_hasReceivedAirTailswipeAntigravity = true;
			}
		}

		/// <summary>
		/// Stores the previous state in _lastControllerState before assigning the new one.
		/// OnControllerStateChange then stamps the entry time and frame and swaps the active motor.
		/// A cancelled event leaves everything untouched.
		/// </summary>
		private void ChangeState(PlayerControllerState value)
		{
			var newState = new PlayerControllerStateChangeEvent(this, value);
			Events.SendEvent(newState);
			if (!newState.Canceled)
			{
				var oldState = this.ControllerState;
				_lastControllerState = _controllerState;
				_controllerState = value;
				OnControllerStateChange(oldState, value);
			}
		}

		/// <summary>
		/// The reset sound only plays when there was a streak to lose.
		/// </summary>
		public void ResetCombo()
		{
			if (Combo > 0)
			{
				PlayfulAudio.PostEvent("MobKillStreak_Reset");
			}

			this.Combo = 0;
		}

		public void ComboSingle()
		{
			this.Combo = Mathf.Min(this.Combo + 1, Score.MaximumCombo);
		}

		/// <summary>
		/// Saves the start position, start velocity and time of the current arc. When rising, it
		/// also saves the apex height, computed from the vertical speed and the current gravity.
		/// GetCurrentProjectedVelocity and DoubleJump rebuild the arc from these values.
		/// </summary>
		public void SetJumpProjection()
		{
			LastJumpPosition = Position;
			_lastJumpVelocity = Velocity;
			LastJump = Time.time;
			if (Velocity.y > 0)
			{
				LastJumpHeight = Ballistics.CalculateVerticalHeight(Velocity.y, -Physics.gravity.y * _gravityModifier);
			}
			else
			{
				LastJumpHeight = 0;
			}
		}

		/// <summary>
		/// LastGroundContactPosition can be written both from real ground hits in CheckGrounded and
		/// from manual overrides such as warps, bounces and walking walls. The override time is
		/// stamped with it.
		/// </summary>
		public void OverrideLastGroundContactPosition(Vector3 pos)
		{
			LastGroundContactPosition = pos;
			LastGroundContactOverrideTime = Time.time;
		}

		/// <summary>
		/// Ignored within 1 s of the last bounce or while any jump is in progress. A direction
		/// within about 11 degrees of straight up, where the dot product exceeds 0.98, bounces the
		/// player along it. Otherwise the direction is flattened and the player is sent back
		/// against the current velocity. OnBounceInteraction replaces Force with StrongForce, so
		/// the flattened direction times 13 is what usually applies.
		/// </summary>
		public void BurrowDiveBounce(Vector3 bounceDir, bool playEffects = true)
		{
			if (Time.time - _lastBurrowDiveBounceTime < _burrowDiveBounceCooldown)
			{
				return;
			}

			if (this.JumpType != PlayerJumpType.None)
			{
				return;
			}

			this.SetDesiredControllerState(PlayerControllerState.Default);

			var bottomBounce = Vector3.Dot(bounceDir, Vector3.up) > 0.98f;
			var bouncePower = 13f;
			if (!bottomBounce)
			{
				bounceDir.y = 0;
			}

			var playerBounceOut = bottomBounce ? bounceDir.normalized : -1 * Velocity.normalized;
			var bounceEvent = new BounceInteractionEvent(this, playerBounceOut * bouncePower, true, PlayerJumpType.BurrowBounce);
			bounceEvent.BounceDistance = bouncePower;
			bounceEvent.StrongForce = bounceDir.normalized * bouncePower;
			bounceEvent.StrongBounceDistance = bouncePower;
			this.SendEvent(bounceEvent);

			_lastBurrowDiveBounceTime = Time.time;

			if (playEffects)
			{
				EffectUtil.PlayEffectAt(this, _burrowDiveBumpEffect, transform.position);
			}

			StartCoroutine(Input.RumbleForSeconds(2, 0.15f));
		}

		/// <summary>
		/// Position and input locks are ExistenceLocks keyed by owner object.
		/// OnPositionLockStateChanged and OnInputLockStateChanged react when the overall locked
		/// state flips.
		/// </summary>
		public void AddPositionLock(Object lockObject)
		{
			_positionLockManager.AddLock(lockObject);
		}

		public void RemovePositionLock(Object lockObject)
		{
			_positionLockManager.RemoveLock(lockObject);
		}

		public void AddInputLock(Object lockObject)
		{
			_inputLockManager.AddLock(lockObject);
		}

		public void RemoveInputLock(Object lockObject)
		{
			_inputLockManager.RemoveLock(lockObject);
		}

		/// <summary>
		/// Called back by the position ExistenceLock when its overall locked state changes.
		/// </summary>
		private void OnPositionLockStateChanged(bool state)
		{
			if (state)
			{
				LockPosition();
			}
			else
			{
				UnlockPosition();
			}
		}

		private void OnInputLockStateChanged(bool state)
		{
			if (state)
			{
				Input.InputEnabled = false;
			}
			else
			{
				Input.InputEnabled = true;
			}
		}

		/// <summary>
		/// Always returns to Grounded rather than the state held before locking. CheckGrounded
		/// corrects this on the next frame if the player is actually airborne.
		/// </summary>
		private void UnlockPosition()
		{
			UnlockPosition(PlayerMoveState.Grounded);
		}

		private void UnlockPosition(PlayerMoveState moveState)
		{
			this.MoveState = moveState;
			// Input stays off until FadeInRoutine has finished, so releasing a position lock
			// during the intro does not hand control back early.
			if (_hasFinishedFadingIn)
			{
				Input.InputEnabled = true;
			}

			Velocity = Vector3.zero;
			TargetVelocity = Vector3.zero;
			VisualController.SetAnimBool("IsOnGround", true, false);
			VisualController.SetAnimBool ("IsFalling", false, false);
			VisualController.SetAnimBool ("IsPushing", false, false);
			VisualController.SetAnimFloat(Animator.StringToHash("Speed"), 0);
			VisualController.SetAnimFloat(Animator.StringToHash("InputMagnitude"), 0);
			VisualController.SetAnimFloat(Animator.StringToHash("GroundDistance"), 0);
			VisualController.SetAnimFloat(Animator.StringToHash("DesiredSpeed"), 0);
		}

		/// <summary>
		/// An active burrow is ended, and the controller state returns to Default before movement
		/// is locked. Velocities and animator movement values are zeroed so the character stands
		/// idle while locked.
		/// </summary>
		private void LockPosition()
		{
			if (this.MoveState == PlayerMoveState.Locked)
			{
				return;
			}

			if (this.IsBurrowing)
			{
				this.ActiveMotor.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.EndBurrow));
			}

			this.SetDesiredControllerState(PlayerControllerState.Default);

			MoveState = PlayerMoveState.Locked;
			Input.InputEnabled = false;
			Velocity = Vector3.zero;
			TargetVelocity = Vector3.zero;
			VisualController.SetAnimBool("IsOnGround", true, false);
			VisualController.SetAnimBool ("IsFalling", false, false);
			VisualController.SetAnimBool ("IsPushing", false, false);
			VisualController.SetAnimFloat(Animator.StringToHash("Speed"), 0);
			VisualController.SetAnimFloat(Animator.StringToHash("InputMagnitude"), 0);
			VisualController.SetAnimFloat(Animator.StringToHash("GroundDistance"), 0);
			VisualController.SetAnimFloat(Animator.StringToHash("DesiredSpeed"), 0);
		}

		/// <summary>
		/// The upward probe starts at the player's current XZ but at the height held before the
		/// move, and reaches one collider height. A hit on a Rigidbody means a moving body has
		/// shoved the player upward. The player is then placed on the ground found below the probe
		/// start, or back at the old position. Otherwise the collider's result stands.
		/// </summary>
		private void TryToFixTunneling(Vector3 originPosition, Vector3 resultPosition)
		{
			// Try to figure out if someone has an animated object moving through us (rigidbody w/ animatedpoweredmovingplatform)
			// so we can fix our position while tunneling.
			
			Vector3 heightCheckOrigin = this.Position;
			heightCheckOrigin.y = originPosition.y;

			if (Physics.Raycast(heightCheckOrigin, Vector3.up, out var hit, this.Collider.height, GroundTracker.GroundTraceLayer))
			{
				this.TunnelingHitByRigidBody = hit.collider.gameObject.GetComponent<Rigidbody>() != null;
			}

			if (this.TunnelingHitByRigidBody)
			{
				// If so try to ground cast down so we don't get moved all the way up by e.g. animatedpoweredmovingplatform
				if (Physics.Raycast(heightCheckOrigin, Vector3.down, out hit, this.Collider.height, GroundTracker.GroundTraceLayer))
				{
					heightCheckOrigin = hit.point;
				}
				else
				{
					heightCheckOrigin = originPosition;
				}
				
				this.Position = heightCheckOrigin;
			}
			else
			{
				// if nothing weird occurred, let the player do as they like
				this.Position = resultPosition;
			}
		}

		/// <summary>
		/// The starting point comes from the Pusher rigidbody, which FixedUpdate keeps in step with
		/// the player. After the CharacterController move, a rise of more than 0.25 past the
		/// expected height triggers TryToFixTunneling. Example: with a start height of 5 and a move
		/// down to 4.9, ending at 5.4 exceeds 5.25 and is checked.
		/// </summary>
		private void MoveColliderAndFixTunneling(Vector3 newPosition)
		{
			var originalPos = this.Pusher.position;
			var distanceToMove = newPosition - this.Position;

			var _ = this.Collider.Move(distanceToMove);
			
			var meshPosAfterCollide = this.Position;
			// if the new collider position is below the original
			if (newPosition.y < originalPos.y)
			{
				// but the mesh is *above* the original,
				// something scary has happened.
				if (meshPosAfterCollide.y > originalPos.y + 0.25f)
				{
					TryToFixTunneling(originalPos, meshPosAfterCollide);
				}
				// otherwise everything is fine.
			}
			// if the new collider position is above the original,
			else if (meshPosAfterCollide.y > newPosition.y + 0.25f)
			{
				TryToFixTunneling(originalPos, meshPosAfterCollide);
			}
			else
			{
				this.TunnelingHitByRigidBody = false;
			}
		}

		/// <summary>
		/// Applies the position delta, then keeps only the yaw of the combined rotation so the
		/// player stays upright. A delta that leaves forward vertical keeps the old rotation.
		/// </summary>
		public void MoveBy(Vector3 positionDelta, Quaternion rotationDelta)
		{
			transform.position += positionDelta;
			var finalRotation = transform.rotation * rotationDelta;
			var lookForward = finalRotation * Vector3.forward;
			lookForward.y = 0;
			if (lookForward.sqrMagnitude > 0)
			{
				transform.rotation = Quaternion.LookRotation(lookForward);
			}
		}

		/// <summary>
		/// Moves through the CharacterController when one is enabled. Step-up only runs for
		/// grounded moves when checkForStep is set. Ground-delta moves in CheckGrounded and slope
		/// slipping pass false.
		/// </summary>
		public void MovePosition(Vector3 newPosition, bool checkForStep = true)
		{
			if (Collider != null && Collider.enabled)
			{
				if (checkForStep && MoveState == PlayerMoveState.Grounded)
				{
					// The step mask is taken from the ground tracker on first use. A value of zero
					// means it has not been set yet.
					if (_stepLayerMask == 0)
					{
						_stepLayerMask = GroundTracker.GroundTraceLayer;
					}

					var horizontalDelta = newPosition - transform.position;
					horizontalDelta.y = 0;

					// A purely vertical move has no direction to probe, so it skips the step
					// check.
					if (horizontalDelta.sqrMagnitude > 0)
					{
						horizontalDelta.Normalize();

						var forward = horizontalDelta;
						horizontalDelta *= StepHorizontalOffsetCheck;
						horizontalDelta.y = StepHeight;

						// Example: standing at height 0, the probe starts 0.75 ahead at height
						// 0.75 and casts down 0.75. If it finds flat ground at 0.5, a forward ray
						// at height 0.25 must hit a steep face for this to count as a step.
						if (Physics.Raycast(transform.position + horizontalDelta, Vector3.down, out var hit, StepHeight, _stepLayerMask, QueryTriggerInteraction.Ignore))
						{
							if (hit.point.y > newPosition.y)
							{
								if (hit.normal.y >= MinimumStepYNormal)
								{
									var origin = transform.position;
									origin.y = (origin.y + hit.point.y) / 2f;
									if (Physics.Raycast(origin, forward, out var sphere, StepHorizontalOffsetCheck, _stepLayerMask, QueryTriggerInteraction.Ignore))
									{
										if (sphere.normal.y < MinimumStepYNormal)
										{
											// The collider is first lifted straight up to the step
											// top. The final target is then set 0.25 below the
											// step top, so the horizontal move lands onto it
											// instead of floating above it.
											newPosition.y = hit.point.y;
											var tempMove = Position;
											tempMove.y = newPosition.y;
											MoveColliderAndFixTunneling(tempMove);
											newPosition.y -= InsetFromStepHitPoint;
										}
									}
								}
							}
						}
					}
				}

				MoveColliderAndFixTunneling(newPosition);
			}
			else
			{
				// With no enabled collider, the transform is set directly and no collision occurs.
				transform.position = newPosition;
			}
		}

		/// <summary>
		/// Collider-drift settings. The limit is compared with a squared distance, so 1.75 allows
		/// about 1.32 units of separation between the collider and the Pusher.
		/// </summary>
		public float MaxAcceptableColliderDriftSquared = 1.75f;
		public float ColliderDriftCorrectionMagnitude = 0.25f;

		private void CheckForColliderDrift()
		{
			isColliderDrifting = false;

			var distFromPusher = (Collider.transform.position - Pusher.position).sqrMagnitude;
			if (distFromPusher > MaxAcceptableColliderDriftSquared)
			{
				isColliderDrifting = true;

				// yank it back
				var dirFromPusher = (Pusher.position - Collider.transform.position).normalized;
				Collider.Move(dirFromPusher * ColliderDriftCorrectionMagnitude);
			}
		}

		/// <summary>
		/// Ignored while any control override is active, when there is no source, or after death.
		/// Otherwise the current velocity is reversed.
		/// </summary>
		private void OnKnockbackInteraction(KnockbackInteractionEvent e)
		{
			if (UnderExternalControl || e.SourceComponent == null || ControllerState == PlayerControllerState.Dead)
			{
				return;
			}
			RepelFrom(e.SourceComponent.transform, SwipeResultReaction.ReverseVelocity);
		}

		private void OnDamageInteraction(DamageInteractionEvent e)
		{
			// While an override controls the player, damage goes to each PlayerControlOverride in
			// the list and not to Health. Bottomless-pit damage always bypasses overrides so a
			// fall can still kill.
			if (UnderExternalControl && e.DamageType != DamageType.BottomlessPit)
			{
				//send damage interaction to control override component
				for (int i = 0; i < _controlOverrides.Count; i++)
				{
					var controlOverride = _controlOverrides[i] as PlayerControlOverride;
					if (controlOverride != null)
					{
						controlOverride.OnDamageInteraction(e);
					}
				}
			}
			else if (DoesDamageTypeHurt(e.DamageType))
            {
                Health.OnDamageInteraction(e);
				StartCoroutine (Input.RumbleForSeconds (0.5f, 0.2f));
            }
		}

		/// <summary>
		/// Compares squared speeds against a factor of 5. A target speed of 5 (25) against an
		/// actual speed of 2 (4 × 5 = 20) counts as pushing into the wall.
		/// </summary>
		public bool IsMovingIntoWall()
		{
			return GroundTracker.IsContactingWall && TargetVelocity.sqrMagnitude > Velocity.sqrMagnitude * _pushingVelDiffThreshold;
		}

		/// <summary>
		/// Bottomless pits always hurt. While burrowing, only the Burrowed damage type gets
		/// through.
		/// </summary>
		private bool DoesDamageTypeHurt(DamageType damageType)
        {
            if (damageType == DamageType.BottomlessPit)
            {
                return true;
            }

            if (IsBurrowing && damageType != DamageType.Burrowed)
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Sends an amount of -1 along with the death type. It does nothing once health is already
		/// 0, which stops a second death. The respawn-event override is always cleared.
		/// </summary>
		public void Kill(DamageType damageType, DeathType deathType)
		{
			OverrideRespawnEvent = null;
			if (Health.CurrentHealth != 0)
			{
				CurrentDeathType = deathType;
				Events.SendEvent(new DamageInteractionEvent(this, damageType, -1, deathType));
			}
		}

		/// <summary>
		/// Uses the head bone when Start found one. Without a camera motor it returns the viewport
		/// centre (0.5, 0.5, 0).
		/// </summary>
		public Vector3 GetHeadViewportPosition()
		{
			var headPos = HeadTransform != null ? HeadTransform.position : transform.position;
			if (CameraMotor.Instance != null && CameraMotor.Instance.MyCamera != null)
			{
				return CameraMotor.Instance.MyCamera.WorldToViewportPoint(headPos);
			}

			return new Vector3(0.5f, 0.5f, 0f);
		}

		/// <summary>
		/// Registered in Awake for GameConfiguration.OnAllScenesLoaded and removed in OnDestroy.
		/// </summary>
		private void DoFadeIn()
		{
			StartCoroutine (FadeInRoutine());
		}

		private IEnumerator FadeInRoutine()
		{
			// Cleared first so that UnlockPosition will not re-enable input until this routine
			// completes.
			_hasFinishedFadingIn = false;
			var requestedFadeOut = false;

			// Without a cutscene, the screen is covered before anything else happens. The flag
			// records that this object owns a fade request.
			if (!CutsceneSequence.HasActiveCutscene)
			{
				requestedFadeOut = true;
				yield return GlobalFadeController.RequestFadeOut (this);
			}

			while(CameraMotor.Instance == null)
			{
				yield return null;
			}

			while(CutsceneSequence.HasActiveCutscene && !CutsceneSequence.AllowPlayerControllerFadeIn)
			{
				yield return null;
			}

			// If something else left the screen partly faded, this object requests its own
			// fade-out, which the ReleaseFadeOut further down releases.
			if (GlobalFadeController.IsPartiallyFadedOut && ! requestedFadeOut)
			{
				requestedFadeOut = true;
				yield return GlobalFadeController.RequestFadeOut (this);
			}

			while (!GameHook.Instance.IsStarted)
			{
				yield return null;
			}

			// A spawn position is only chosen when no warp has happened and the cutscene does not
			// take over the fade-in. Otherwise the current position becomes the spawn position
			// once.
			if (!CutsceneSequence.AllowPlayerControllerFadeIn && !_hasPlayerWarped)
			{
				FigureOutSpawnPosition();
			}
			else
			{
				if (!HasSetLastSpawnPosition)
				{
					LastSpawnPosition = this.transform.position;
					HasSetLastSpawnPosition = true;
				}
			}

            yield return new WaitForSeconds(WaitDurationBeforeLevelFadeIn);

            if (CameraManager.Instance != null)
            {
                CameraManager.Instance.StopRenderingPlayerOnTop();
            }

			// The death fade type is used when the death screen is showing, so coming back after a
			// death reveals the level with the matching fade.
			GlobalFadeController.DesiredFadeType ft = GlobalFadeController.DesiredFadeType.Normal;
			if (GameHook.Instance != null && GameHook.Instance.DeathScreen != null && GameHook.Instance.DeathScreen.isActiveAndEnabled)
			{
				ft = GlobalFadeController.DesiredFadeType.Death;
            }

            yield return new WaitUntil(() => GlobalLod.Instance.IsProcessingFinished);

            // Handlers of the event can veto the wave. The checks below add more vetoes: an exit
            // override tag, missing cached metadata for the persistent level, a hub scene, or any
            // start that is not a fresh start.
            var shouldReallyWave = new PlayerVisualController.ShouldThePlayerReallyWave();
			GlobalEvents.Node.SendEvent(shouldReallyWave);
			if (UniqueTag.GetObject(CheckpointManager.ExitOverride) != null)
			{
				// Ties into the hack below to not have other doors wave!
				shouldReallyWave.DoNotWave();
			}

			// HACK!
			{
				// Try to get the world scene for the path node, if the world scene says
				// not to wave, then don't wave. (WorldMapManagedChunk at least).
				var _worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
				if (_worldMapManager != null)
				{
					var scene = _worldMapManager.GetCachedMetaData(GameScenesInterface.PersistentLevelName);
					if (scene == null)
					{
						shouldReallyWave.DoNotWave();
					}
				}

				// And finally, never wave if you are in a hub!
				if (GameConfiguration.IsHubScene(GameScenesInterface.PersistentLevelName))
				{
					shouldReallyWave.DoNotWave();
				}

				if (GameConfiguration.Instance != null)
				{
					if (GameConfiguration.Instance.IsFreshStart == false)
					{
						shouldReallyWave.DoNotWave();
					}
				}
			}
			bool wantsWave = shouldReallyWave.ShouldWave;

			// The level-start head-look only runs in levels without an XZ axis lock and with no
			// cutscene playing. It waits an extra half second if the screen is still partly faded.
			if (wantsWave && CameraManager.Instance != null)
			{
				// if the game level isn't 2 dimensional, start the level cinemachine headlook
				if (GameConfiguration.Instance == null || GameConfiguration.Instance.ActiveLevelSettings == null || !GameConfiguration.Instance.ActiveLevelSettings.UseXzInputAxisLock)
				{
					if (!CutsceneSequence.HasActiveCutscene)
					{
						CameraManager.Instance.GetFlatScreenCamera().LevelStartCinemachineHeadlook();
						if (GlobalFadeController.IsPartiallyFadedOut)
						{
							yield return new WaitForSeconds(0.5f);
						}
					}
				}
			}

			VisualController.DoIntroOverlays();
			yield return GlobalFadeController.ReleaseFadeOut (this, ft);

			while (CutsceneSequence.HasActiveCutscene)
			{
				yield return null;
			}

			// The position lock taken in Start is released only after cutscenes end. Input stays
			// locked until the player reaches Grounded, and only then is the intro marked
			// finished.
			RemovePositionLock(this);

			yield return new WaitUntil(() => MoveState == PlayerMoveState.Grounded);

			RemoveInputLock(this);
			_hasFinishedFadingIn = true;
			VisualController.DoIntroAnimation(wantsWave);
		}

		private IEnumerator DeathRoutine(bool isGameOver)
		{
			// In demo builds a game over hands off to the demo wrapper's outro and skips the
			// normal death flow.
			if (isGameOver && GameConfiguration.Instance.IsDemo)
			{
				DemoWrapperController.Instance.Outro();
				yield break;
			}

			var didHalfClose = false;
			var didFullClose = false;

			PlayfulAudio.PostEvent(_deathSequenceBeginAudioTrigger);

			if (CameraManager.Instance != null && CurrentDeathType != DeathType.Fall)
			{
				CameraManager.Instance.StartRenderingPlayerOnTop();
			}

			// Every child collider is disabled, so the death hop below passes through the world
			// freely.
			var colliders = GetComponentsInChildren<Collider>();
			for (int i = 0; i < colliders.Length; i++)
			{
				colliders[i].enabled = false;
			}

			// With a death screen and no fade in progress, the circle-close callbacks set the two
			// flags and play their sounds. Otherwise both stages count as done at once.
			if (GameHook.Instance.DeathScreen != null && !GlobalFadeController.IsPartiallyFadedOut)
			{
				StaticCoroutine.Do(GlobalFadeController.RequestFadeOut(this, GlobalFadeController.DesiredFadeType.Death, () =>
				{
				     didHalfClose = true;
			     	 PlayfulAudio.PostEvent(_deathSequenceCircleHalfClosedAudioTrigger);
				}, () =>
				{
					didFullClose = true;
			     	PlayfulAudio.PostEvent(_deathSequenceCircleFullClosedAudioTrigger);
				}));
			}
			else
			{
				didHalfClose = didFullClose = true;
			}

			if (CameraMotor.Instance != null && CameraMotor.Instance.MyCamera != null)
			{
				var lookVector = CameraMotor.Instance.MyCamera.transform.position - this.transform.position;
				lookVector.y = 0;
				if (lookVector.sqrMagnitude > 0)
				{
					transform.rotation = Quaternion.LookRotation(lookVector);
				}
			}

			while (!didHalfClose)
			{
				yield return null;
			}

			_visualController.TriggerDeathFinish();

			// A non-fall death makes the player hop up _deathJumpHeight at default gravity. Fall
			// deaths keep their current velocity.
			if (this.CurrentDeathType != DeathType.Fall)
			{
				_gravityModifier = DefaultGravityModifier;
				Velocity = Vector3.up * CalculateJumpSpeed(_deathJumpHeight);
			}

			// Velocity and position are integrated by hand until the fade fully closes, because
			// the colliders are off and the motors no longer run.
			while (!didFullClose)
			{
				Velocity += Physics.gravity * GravityModifier * Time.deltaTime;
				transform.position += Velocity * Time.deltaTime;
				yield return null;
			}

			// Stops playback on every triggerable of this type found in the scene before the
			// reload.
			var binkTriggerables = FindObjectsOfType<BinkTriggerable>();
			for (int i = 0; i < binkTriggerables.Length; i++)
			{
				var bt = binkTriggerables[i];
				bt.StopBinks();
			}

			if (CameraManager.Instance != null)
			{
				CameraManager.Instance.StopRenderingPlayerOnTop();
			}
			GlobalFadeController.ReleaseFadeOutFireAndForget(this, GlobalFadeController.DesiredFadeType.Normal);

			if (isGameOver)
			{
				// On game over, the active level name is preferred over the checkpoint scene.
				// Outside hubs that level's checkpoint is cleared before loading it as a lost
				// life.
				var checkpointScene = string.IsNullOrEmpty(CheckpointManager.ActiveLevelName) ? CheckpointManager.GetCheckpointScene() : CheckpointManager.ActiveLevelName;
				if (!GameConfiguration.IsInHub)
				{
					CheckpointManager.Clear(checkpointScene);
				}

				GameHook.Instance.LoadScene(checkpointScene, GameHook.LoadType.LifeLost);
			}
			else
			{
				// The checkpoint scene is reloaded as a lost life when there is no active mode or
				// the mode's RestartLevelOnPlayerDeath returns false. Otherwise the active level
				// name is preferred, and the load type depends on whether lives are being lost.
				bool shouldRestartLevel = Game.ActiveMode == null || !Game.ActiveMode.RestartLevelOnPlayerDeath();
				if (shouldRestartLevel)
				{
					var checkpointScene = CheckpointManager.GetCheckpointScene();

					GameHook.Instance.LoadScene(checkpointScene, GameHook.LoadType.LifeLost);
				}
				else
				{
					var nextLevel = CheckpointManager.GetCheckpointScene();

					// Prefer the active level name when one has been set; otherwise return to the standard checkpoint.
					if (!string.IsNullOrEmpty(CheckpointManager.ActiveLevelName))
					{
						nextLevel = CheckpointManager.ActiveLevelName;
					}

					GameHook.Instance.LoadScene(nextLevel, Game.ShouldPlayerLoseLives() ? GameHook.LoadType.LifeLost : GameHook.LoadType.Reload);
				}
			}
			yield break;
		}

		/// <summary>
		/// The life is taken before the check, so a player with 1 life drops to 0 and gets the
		/// game-over DeathRoutine. Otherwise the death details are stored in CheckpointManager
		/// before the ordinary DeathRoutine runs.
		/// </summary>
		private void LoseLifeAndReset()
		{
			var shouldLoseLife = Game.ShouldPlayerLoseLives();
			if (shouldLoseLife)
			{
				SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.Increment(-1);
			}


			if (shouldLoseLife && SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.GetIntValue() <= 0)
			{
				StartCoroutine(DeathRoutine(true));
			}
			else
			{
				CheckpointManager.SetDeathInformation(LastDamageType, CurrentDeathType);
				StartCoroutine(DeathRoutine(false));
			}
		}

		public float GetTimeInActionState()
		{
			return Time.time - _actionStateEnterTime;
		}

		/// <summary>
		/// Refused after death, for a state with no registered motor, or when that motor's
		/// CanEnterState returns false. Passing these checks returns true, even though the Rolling
		/// rule or a cancelled change event can still leave the state unchanged.
		/// </summary>
		public bool SetDesiredControllerState(PlayerControllerState controllerState)
		{

			PlayerMotor motor;
			_motorMap.TryGetValue(controllerState, out motor);
			if (this.ControllerState == PlayerControllerState.Dead ||
				motor == null ||
				!motor.CanEnterState())
			{
				return false;
			}

			this.ControllerState = controllerState;

			return true;
		}

		/// <summary>
		/// The jump type is set even when the state request was refused.
		/// </summary>
		public void ForceStateAndJumpType(PlayerControllerState state, PlayerJumpType jumpType)
		{
			this.SetDesiredControllerState(state);
			this.JumpType = jumpType;
		}

		/// <summary>
		/// Also true for WasInStateThreshold seconds after leaving the state, measured from the
		/// time OnMoveStateChange stamped.
		/// </summary>
		public bool IsOrWasInMoveState(PlayerMoveState state)
		{
			return MoveState == state || (_lastMoveState == state && Time.time < _moveStateEnterTime + WasInStateThreshold);
		}

		public void MarkAsLandedOnPole()
		{
			HasLandedOnPole = true;
		}

		/// <summary>
		/// These glide helpers set ControllerState directly, so they skip the motor checks in
		/// SetDesiredControllerState.
		/// </summary>
		public void EnterGlide()
		{
			ControllerState = PlayerControllerState.Gliding;
		}

		public void EarlyExitGlide()
		{
			ControllerState = PlayerControllerState.Default;
		}

		/// <summary>
		/// Only acts while a pole is active. The active pole and every nearby pole go on cooldown
		/// so the player is not grabbed again immediately.
		/// </summary>
		public void ExitClimbingPole()
		{
			if (ActivePole != null)
			{
				ActivePole.GoOnCooldown();
				for (int i = 0; i < NearbyPoles.Count; i++)
				{
					NearbyPoles[i].GoOnCooldown();
				}

				ActivePole = null;
				HasLandedOnPole = false;
				ControllerState = PlayerControllerState.Default;
				JumpType = PlayerJumpType.None;
			}
		}

		/// <summary>
		/// Entering a pole counts as airborne and gives back the double and spin jumps.
		/// </summary>
		public void EnterClimbingPole(ClimbingPole pole)
		{
			ActivePole = pole;
			HasLandedOnPole = false;
			ControllerState = PlayerControllerState.Climbing;
			MoveState = PlayerMoveState.InAir;
			ResetJumps();
		}

		public void AddNearbyPole(ClimbingPole pole)
		{
			if (!NearbyPoles.Contains(pole))
			{
				NearbyPoles.Add(pole);
			}
		}

		public void RemoveNearbyPole(ClimbingPole pole)
		{
			if (NearbyPoles.Contains(pole))
			{
				NearbyPoles.Remove(pole);
			}
		}

		/// <summary>
		/// Skipped while carrying. It checks up to 50 overlaps within 0.75 units on every layer
		/// except Player, including triggers, and hands the player to the first trigger that
		/// belongs to a ClimbingPole.
		/// </summary>
		private void TryEnterClimbingPoleBelow()
		{
			if (_activeCarryable != null)
			{
				return;
			}

			var count = Physics.OverlapSphereNonAlloc(transform.position, 0.75f, _overlapColliders, ~(1 << LayerMask.NameToLayer("Player")), QueryTriggerInteraction.Collide);

			for (int i = 0; i < count; i++)
			{
				var c = _overlapColliders[i];
				if (!c.isTrigger)
				{
					continue;
				}

				var pole = c.GetComponentInParent<ClimbingPole>();
				if (pole != null)
				{
					pole.TryEnterPlayer(this, true);
					break;
				}
			}
		}

		public void DoEmotion(PlayerVisualController.Emotion emotion)
		{
			if (VisualController != null)
			{
				VisualController.AddEmotion(emotion, this.HappyDuration);
			}
		}

		/// <summary>
		/// Registration order matters: TopControllerOverride picks the enabled override added last.
		/// </summary>
		public void AddControlOverride(Behaviour control)
		{
			if (control != null && !_controlOverrides.Contains(control))
			{
				_controlOverrides.Add(control);
			}
		}

		/// <summary>
		/// Matches the exact runtime type only, so a subclass of T is not returned.
		/// </summary>
		public T GetControlOverride<T>() where T : Behaviour
		{
			var type = typeof (T);
			return (T) _controlOverrides.Find(x => type == x.GetType());
		}

		public bool IsControlledByType<T>()
		{
			var type = typeof (T);
			return _controlOverrides.Exists(x => type == x.GetType());
		}

		/// <summary>
		/// Requires the control to be both registered and enabled.
		/// </summary>
		public bool IsControlledBy(Behaviour control)
		{
			return control != null && control.enabled && _controlOverrides.Contains(control);
		}

		public void RemoveControlOverride(Behaviour control)
		{
			_controlOverrides.Remove(control);
		}

		private void CleanControlOverrides()
		{
			// Removes entries for destroyed components, which compare equal to null in Unity.
			_controlOverrides.RemoveAll(control => control == null);
		}

		/// <summary>
		/// Zeros the target, local and world velocities together so no motor re-applies a leftover
		/// component.
		/// </summary>
		public void ClearVelocity()
		{
			SetTargetXZVelocity(Vector3.zero);
			SetXZVelocity(Vector3.zero);
			Velocity = Vector3.zero;
		}

		/// <summary>
		/// Always uses the default gravity modifier, not the current one, so temporary gravity
		/// changes do not change jump heights. The result is also stored in LastJumpSpeed.
		/// </summary>
		public static float CalculateJumpSpeed(float height)
		{
			var gravMag = -Physics.gravity.y;
			if (Instance != null)
			{
				gravMag *= Instance.DefaultGravityModifier;
			}

			LastJumpSpeed = Ballistics.CalculateVerticalSpeed(height, gravMag);
			return LastJumpSpeed;
		}

		public static bool LogPlayerMovementStats = false;

		/// <summary>
		/// Writes only LocalVelocity with Y dropped. Velocity changes later, when JumpWithVelocity
		/// or a motor rebuilds it from LocalVelocity.
		/// </summary>
		public void SetXZVelocity(Vector3 newVelocity)
		{
			if (LogPlayerMovementStats)
			{
				DebugPlayful.LogError("SetXZVelocity: " + newVelocity);
			}
			
			LocalVelocity = new Vector3(newVelocity.x, 0, newVelocity.z);
		}

		public Vector3 GetXZVelocity()
		{
			return new Vector3(Velocity.x, 0, Velocity.z);

		}

		public void SetVelocity(Vector3 newVelocity)
		{
			LocalVelocity = newVelocity;
		}

		public void SetTargetXZVelocity(Vector3 targetVelocity)
		{
			TargetVelocity = new Vector3(targetVelocity.x, 0, targetVelocity.z);
		}

		public void SetTargetVelocity(Vector3 targetVelocity)
		{
			TargetVelocity = targetVelocity;
		}

		public void Warp(Vector3 position, bool warpCamera = true, bool groundPlayer = false)
		{
			// This flag makes FadeInRoutine keep the warped position instead of choosing a spawn
			// point.
			_hasPlayerWarped = true;

			// Ensure that no car trails are showing up from prior driving
			VisualController.PrepTrailsForWarp();

			if (groundPlayer)
			{
				var down = Vector3.down;

				// Grounding only moves the target when the ray finds ground within 2 units below
				// it, on layers that collide with the player. Triggers are ignored.
				if (Physics.Raycast(position - (down * GroundingTraceUpOffset), down, out var outHit, GroundingTraceDistance, WarpToGroundLayerMask,
					QueryTriggerInteraction.Ignore))
				{
					position = outHit.point;
				}
			}

			CameraMotor.RemoveAllZones();

			// reset controller state
			SetDesiredControllerState(PlayerControllerState.Default);

			// The delta is taken before moving, so Cinemachine can shift its own state by the same
			// amount.
			var delta = position - transform.position;
			transform.position = position;
			LastGroundContactPosition = position;
			LastStableGroundPosition = position;

			// In 2D levels the axis anchor follows the warp, so MovePlayer's axis pinning does not
			// pull the player back.
			if (Use2DMovement())
			{
				InputLockAxisPosition = position;
			}

			var sp = GetComponent<AutomagicalSmoothPhysics>();
			if (sp != null)
			{
				sp.ResetPositioning();
			}
			
			if (warpCamera)
			{
				// The camera snaps to the new spot. Cinemachine is told about the jump, and an
				// active tracked dolly has its state updated at once, so the camera does not glide
				// across the level.
				CameraMotor.WarpToTrack();
				if (CameraManager.Instance != null && CameraManager.Instance.IsCinemachineActive)
				{
					CameraManager.Instance.TrackingTarget.transform.position = position;
					CameraManager.Instance.CinemachineFreeLook.OnTargetObjectWarped(CameraManager.Instance.TrackingTarget.transform, delta);
					if (CameraManager.Instance.CinemachineBrain.ActiveVirtualCamera != null)
					{
						var trackDolly = CameraManager.Instance.CinemachineBrain.ActiveVirtualCamera.VirtualCameraGameObject.GetComponentInChildren<CinemachineTrackedDolly>();
						if (trackDolly != null)
						{
							var cameraState = CameraManager.Instance.CinemachineBrain.ActiveVirtualCamera.State;
							trackDolly.MutateCameraState(ref cameraState, -1);
						}
					}
				}
			}

			var warpEvent = new PlayerWarpEvent(this);
			Events.SendEvent(warpEvent);
			GlobalEvents.Node.SendEvent(warpEvent);
		}

		public void Warp(Transform trans, bool warpCamera = true, bool groundPlayer = false)
		{
			trans.rotation = trans.rotation;
			VisualController.SetLookDirection(trans.forward);
			this.VisualController.transform.rotation = trans.rotation;
			Warp(trans.position, warpCamera, groundPlayer);
		}

		/// <summary>
		/// Automated XZ input is taken from the level settings when they ask for it. The look
		/// direction becomes the horizontal forward: right (1,0,0) crossed with up gives (0,0,1).
		/// </summary>
		public void ResetForward()
		{
			if (this.Input != null)
			{
				if (GameConfiguration.Instance != null)
				{
					if (GameConfiguration.Instance.ActiveLevelSettings != null)
					{
						if (GameConfiguration.Instance.ActiveLevelSettings.UseAutomatedXzInput)
						{
							this.Input.AutomatedInputXz = GameConfiguration.Instance.ActiveLevelSettings.AutomatedXzInput;
						}
					}
				}
			}
			
			VisualController.SetLookForward(Vector3.Cross(transform.right, Vector3.up));
		}

		/// <summary>
		/// Refused without a source or while burrowing. The source becomes a position-lock owner,
		/// and only Unsquish with the same source releases it.
		/// </summary>
		public bool Squish(Object source)
		{
			if (source == null || ControllerState == PlayerControllerState.Burrowing)
			{
				return false;
			}

			AddPositionLock(source);
			VisualController.Squish();

			IAchievementHandler _achievementHandler = TypeRegistry.Resolve<IAchievementHandler>();
			_achievementHandler.UnlockAchievement(AchievementType.Squish.ToString());
			
			return true;
		}

		public void Unsquish(Object source)
		{
			RemovePositionLock(source);
		}

		private void OnHealthStateChange(HealthStateChangeEvent e)
		{
			// Changes are accepted for bottomless pits, while movement is enabled, when
			// CanTakeDamageWhilePositionLocked is set, or during head-look. Other changes while
			// locked are left unaccepted.
			if ((e.DamageInteractionEvent != null && e.DamageInteractionEvent.DamageType == DamageType.BottomlessPit) ||
				MovementEnabled || CanTakeDamageWhilePositionLocked || IsHeadLooking
				)
			{
				e.Accept();
				if (AttackController != null)
				{
					AttackController.OnHealthStateChange(e);
				}

				if (e.IsDamaging)
				{
					LastDamageType = e.DamageInteractionEvent.DamageType;
					LastEnemyType = e.DamageInteractionEvent.EnemyTypeValue;
					if (IsHeadLooking)
					{
						CameraManager.Instance.GetFlatScreenCamera().EndHeadLook();
					}

					// Pit damage skips the motor's damage reaction, because the fall sequence
					// handles it.
					if (ActiveMotor != null && LastDamageType != DamageType.BottomlessPit)
					{
						ActiveMotor.TakeDamage(e);
					}

					// The player leaves any pole before entering Dead, so pole state and
					// controller state do not conflict.
					if (e.NewState == HealthState.Dead)
					{
						ExitClimbingPole();
						ControllerState = PlayerControllerState.Dead;
					}
				}
			}
		}

		private void OnControllerStateChange(PlayerControllerState oldState, PlayerControllerState newState)
		{
			// The entry time and frame stamped here feed HasBeenInStateForABit and
			// WasBurrowDiving.
			_controllerStateEnterTime = Time.time;
			_controllerStateEnterFrame = Time.frameCount;
			switch (newState)
			{
				case PlayerControllerState.Climbing:
				case PlayerControllerState.OnWalkingWall:
                    // Climbing and walking walls need free hands, so any pickup is dropped behind
                    // the player at once.
                    TryDropPickup(true, true);
					_hasReceivedAirTailswipeAntigravity = false;
					break;
				case PlayerControllerState.Dead:
					// On death, tracked stats roll back to the last save, the pickup is dropped,
					// and the life-loss flow starts. Frozen is cleared, but a fall into water,
					// lava or slime keeps a position lock so the body stays put.
					var currentTracker = TypeRegistry.Resolve<IStatTracker>();
					currentTracker.ResetToLastSave();
					TryDropPickup(false, true);
					LoseLifeAndReset();
					if (VisualController != null)
					{
						VisualController.UnHurt(true);
					}

					Frozen = false;

					this.Input.StopRumble();
					
					if (CurrentDeathType == DeathType.Fall)
					{
						VisualController.DrawBehindDisabler.AddLock(this);
						if (LastDamageType == DamageType.Water || LastDamageType == DamageType.Lava || LastDamageType == DamageType.Slime)
						{
							SetTargetVelocity(Vector3.zero);
							AddPositionLock(this);
						}
					}
                    GameConfiguration.Instance.SendPlayerDeath(LastDamageType.ToString(), CurrentDeathType.ToString(), LastEnemyType.ToString());
					break;
			}

			// The motor is swapped after every controller-state change, including death, which has
			// no motor unless one is registered for Dead.
			ResetActiveMotor();
		}

		/// <summary>
		/// A state with no registered motor leaves ActiveMotor null. The old motor is disabled
		/// before the new one is enabled.
		/// </summary>
		private void ResetActiveMotor()
		{
			PlayerMotor newMotor;
			_motorMap.TryGetValue(ControllerState, out newMotor);
			if (ActiveMotor != newMotor)
			{
				if (ActiveMotor != null)
				{
					ActiveMotor.OnMotorDisabled();
				}

				ActiveMotor = newMotor;

				if (ActiveMotor != null)
				{
					ActiveMotor.OnMotorEnabled();
				}
			}
		}

		/// <summary>
		/// Only motors on this same GameObject are accepted. A second motor for a state replaces
		/// the first, and the active motor is re-evaluated at once.
		/// </summary>
		public void AddMotor(PlayerControllerState state, PlayerMotor motor)
		{
			if (motor != null && motor.transform == transform)
			{
				_motorMap[state] = motor;
				ResetActiveMotor();
			}
		}

		private void OnMoveStateChange(PlayerMoveState newState)
		{
			_moveStateEnterTime = Time.time;
			// Leaving the ground from a surface that transmits velocity takes on that surface's
			// speed, its frame delta divided by deltaTime. Any other change clears the inherited
			// velocity.
			if (newState == PlayerMoveState.InAir && GroundTracker.ActiveContact != null && GroundTracker.SurfaceInfo.DoesTransmitVelocity && Time.deltaTime > 0)
			{
				InheritedVelocity = GroundTracker.GroundDelta / Time.deltaTime;
			}
			else
			{
				InheritedVelocity = Vector3.zero;
			}

			if (newState == PlayerMoveState.Grounded)
			{
				_hasReceivedAirTailswipeAntigravity = false;
			}

			switch (_lastMoveState)
			{
				case PlayerMoveState.InAir:
					// Landing from the air ends the jump when falling or flat-grounded, so a later
					// CanJump check can pass.
					if (Velocity.y < 0 || OnFlatGround)
					{
						JumpType = PlayerJumpType.None;
					}

					break;
			}

			switch (newState)
			{
				// Landing resets the combo, restores the double, spin and normal jumps, and clears
				// strong-bounce and burrow-exit flags.
				case PlayerMoveState.Grounded:
					ResetCombo();
					ResetJumps();
					_hasNormalJump = true;
					_nextBounceIsStrong = false;
					BurrowExitJumpFalling = false;
					break;
				case PlayerMoveState.InAir:
					if (JumpType != PlayerJumpType.None)
					{
						break;
					}

					// Walking off a ledge, with no jump, tries to grab a pole below.
					TryEnterClimbingPoleBelow();

					break;
			}
		}

		/// <summary>
		/// Burrowable means the active contact's surface modifier has every bit of
		/// BurrowableSurface set in its mask. A missing tracker, surface info or contact returns
		/// false.
		/// </summary>
		public bool ShouldAutoburrow()
		{
			if (GroundTracker == null)
			{
				return false;
			}

			if (GroundTracker.SurfaceInfo == null)
			{
				return false;
			}

			var isBurrowableGround = (GroundTracker.ActiveContact != null &&
			                          GroundTracker.ActiveContact.ExistingSurfaceModifier != null &&
			                          (GroundTracker.ActiveContact.ExistingSurfaceModifier.SurfaceMask &
			                           SurfaceSettings.SurfaceMask.BurrowableSurface) ==
			                          SurfaceSettings.SurfaceMask.BurrowableSurface);


			return (GroundTracker.ActiveContact != null && isBurrowableGround);
		}

		/// <summary>
		/// Finds the other object's local event node. Objects without one are ignored.
		/// </summary>
		public void TriggerOther(Transform other, Collider hitCollider = null, Vector3 hitNormal = new Vector3(), bool isCollision = true, Vector3 moveDirection = new Vector3())
		{
			var e = other.FindLocalEvents();
			if (e != null)
			{
				TriggerOther(e.Events, hitCollider, hitNormal, isCollision, moveDirection);
			}
		}

		/// <summary>
		/// Collisions send PlayerCollisionEvent and triggers send PlayerTriggerEvent. A receiver
		/// that marks either one lethal puts the player straight into the Dead state.
		/// </summary>
		private void TriggerOther(EventNode other, Collider hitCollider = null, Vector3 hitNormal = new Vector3(), bool isCollision = true, Vector3 moveDirection = new Vector3())
		{
			if (other != null)
			{
				if (isCollision)
				{
					var collisionEvent = new PlayerCollisionEvent(this, hitCollider, hitNormal);
					if (moveDirection != Vector3.zero)
					{
						collisionEvent.SetMoveDirection(moveDirection);
					}

					other.SendEvent(collisionEvent);

					if (collisionEvent.IsLethal)
					{
						ControllerState = PlayerControllerState.Dead;
					}
				}
				else
				{
					var trigger = new PlayerTriggerEvent(this, hitCollider);
					other.SendEvent(trigger);

					if (trigger.IsLethal)
					{
						ControllerState = PlayerControllerState.Dead;
					}
				}
			}
		}

		private void OnTriggerEnter(Collider hitCollider)
		{
			TriggerOther(hitCollider.transform, hitCollider, new Vector3(), false);
		}

		/// <summary>
		/// The active motor can take the hit completely. Otherwise non-kinematic rigidbodies are
		/// pushed with Velocity × PushPower. The normal is flipped whenever it points away from a
		/// point 1 unit above the player's origin, so it always faces the player before
		/// HandleContact uses it.
		/// </summary>
		private void OnControllerColliderHit(ControllerColliderHit collision)
		{
			if (ActiveMotor != null)
			{
				if (ActiveMotor.OnPlayerControllerColliderHit(collision))
				{
					return;
				}
			}

			var rb = collision.rigidbody;
			if (rb != null && !rb.isKinematic)
			{
				rb.AddForceAtPosition(Velocity * PushPower, collision.point);
			}

			var normal = collision.normal;
			if (Vector3.Dot(collision.normal, collision.point - transform.TransformPoint(Vector3.up)) > 0)
			{
				normal = -normal;
			}

			_lastSlopeNormal = normal;
			HandleContact(collision.collider, collision.point, normal, collision.moveDirection);
		}

		private void OnPickupInteraction(PickupInteractionEvent e)
		{
			var carryable = e.SourceComponent.GetComponent<Carryable>();
			if (carryable == null || !carryable.GetCanBePickedUp())
			{
				return;
			}

			PickUpObject(e.SourceObject.transform);
		}

		private bool _performAlternateAction;

		private bool _hasNormalJump;

		/// <summary>
		/// The active motor gets first refusal, and dead players ignore bounces. Force is replaced
		/// by StrongForce, so callers must fill StrongForce in. The jump itself waits for
		/// DoBounceRoutine.
		/// </summary>
		private void OnBounceInteraction(BounceInteractionEvent e)
		{
			if (ActiveMotor != null)
			{
				if (ActiveMotor.OnBounceInteraction(e))
				{
					return;
				}
			}

			if (IsDead)
			{
				return;
			}

			e.Accept();

			if (CameraManager.Instance != null && CameraManager.Instance.IsCinemachineActive)
			{
				if (e.WaitForPlayerToBeGroundedBelowYThresholdToResetCamera)
				{
					GroundedYCameraResetThreshold = e.YThreshold;
				}

				CameraManager.Instance.FreeLookCameraModifier.SendEvent(e);
			}

			e.Force = e.StrongForce;
			e.AcceptedStrongBounce = true;

			_nextBounceIsStrong = false;
			_hasReceivedAirTailswipeAntigravity = false;
			
			StartCoroutine(DoBounceRoutine(e));
		}

		/// <summary>
		/// Waits for the end of the frame so the bounce jump replaces whatever that frame's
		/// movement did. The dive cooldown reset lets the player dive again straight after.
		/// </summary>
		public IEnumerator DoBounceRoutine(BounceInteractionEvent e)
		{
			yield return new WaitForEndOfFrame();
			
			var sourceIsDamagable = e.SourceObject != null && e.SourceObject.GetComponent<NPCElement>() != null && e.SourceObject.GetComponent<CharacterHealth>() != null;

			if (IsBurrowDiving)
			{
				SetDesiredControllerState(PlayerControllerState.Default);
			}

			AttackController.OnBounceInteraction(e);
			OverrideLastGroundContactPosition(this.transform.position);
            ResetDiveCooldown = true; // We expect a bounce to always reset the cooldown
			JumpWithVelocity(e.Force, e.JumpType, e.OverrideHorizontalVelocity, false, true);
			if (sourceIsDamagable)
			{
				StartCoroutine(Input.RumbleForSeconds(0.4f, 0.15f));
			}
		}

		bool _hasPlayerWarped;

		/// <summary>
		/// Kill-on-hit elements are notified first. While holding something or in an air-stun jump,
		/// nothing else happens. A swipe hit the attack controller claims consumes the event.
		/// Carryables that allow pickup on collision are picked up through a PickupInteractionEvent
		/// sent to this object.
		/// </summary>
		private void OnCollisionInteractionEvent(CollisionInteractionEvent e)
		{
			if (e.SourceObject == null)
			{
				return;
			}

			var rke = e.SourceObject.GetComponent<ResponseKillsPlayerOnHitElement>();
			if (rke != null)
			{
				rke.HandlePlayerCollision(this, e.Normal);
			}

			if (PickedUpObject != null || JumpType == PlayerJumpType.AirStunJump)
			{
				return;
			}

			if (ActionState == PlayerActionState.TailSwipe &&
				AttackController.OnCollisionWhileSwiping != null && AttackController.OnCollisionWhileSwiping(e.SourceObject))
			{
				e.Consume();
			}

			var carryable = e.SourceComponent.GetComponent<Carryable>();
			if (carryable == null || !carryable.CanBePickedUpOnCollision || !carryable.GetCanBePickedUp())
			{
				return;
			}

			e.Consume();

			var pickupEvent = new PickupInteractionEvent(carryable);
			this.SendEvent(pickupEvent);
		}

		/// <summary>
		/// One event object is re-initialised for every contact, so a handler that keeps a
		/// reference sees later contacts' data.
		/// </summary>
		Playful.SuperLucky.Interactions.CollisionInteractionEvent _cachedCollisionEvent;

		private void HandleContact(Collider hitCollider, Vector3 point, Vector3 normal, Vector3 moveDirection)
		{
			if (IsDead)
			{
				return;
			}

			// The attached rigidbody decides below whether a bonk may cancel upward speed.
			var rb = hitCollider.attachedRigidbody;

			if (_cachedCollisionEvent == null)
			 _cachedCollisionEvent = new CollisionInteractionEvent(this, hitCollider, normal, false);
			else
			{
				_cachedCollisionEvent.Init(this, hitCollider, normal, false);
			}
			
			hitCollider.SendEvent(_cachedCollisionEvent);
			// While burrowing, IsImmuneDuringBurrow suppresses the collision and trigger events
			// that could mark a hit lethal.
			if (ControllerState != PlayerControllerState.Burrowing || !IsImmuneDuringBurrow)
			{
				TriggerOther(hitCollider.transform, hitCollider, normal, true, moveDirection);
			}

			if (ActiveMotor != null)
			{
				ActiveMotor.HandleContact(hitCollider, point, normal, moveDirection);
			}
			
			// Player hit the top of surface
			var stompEvent = new PlayerStompEvent(this);
			// While stomping, a contact whose normal points upward counts as landing on top of the
			// object.
			if (AttackController.IsStomping && normal.y > 0)
			{
				hitCollider.SendEvent(stompEvent);
			}
			
			// If you are underneath something and it was a valid bonk...
			var didBonk = false;
			// A bonk needs a downward-facing normal (Y below -0.2), a contact more than
			// BonkYOffset above the feet, and rising speed off flat ground. Against static or
			// kinematic objects the player is not holding, Y speed is dropped and the arc
			// re-projected from this point. Without that, MovePlayer's projected-arc floor would
			// restore the rise.
			if (normal.y < MaxBonkYNormal)
			{
				if (point.y > Position.y + BonkYOffset && !OnFlatGround && Velocity.y > 0)
				{
					hitCollider.SendExplicitEvent(new PlayerBonkEvent(this));

					if (rb == null || (rb.isKinematic && !PlayerController.IsHolding(rb.transform)))
					{
						Velocity = LocalVelocity;
						SetJumpProjection();
					}

					didBonk = true;
				}
			}
			
			// Low contacts also count as stomp hits when no bonk happened. These use
			// SendExplicitEvent, unlike the top-surface send above.
			if (!didBonk && point.y <= Position.y + AttackController.StompYOffset)
			{
				if (AttackController.IsStomping)
				{
					hitCollider.SendExplicitEvent(stompEvent);
				}
			}

			if (ActionState == PlayerActionState.Stomping)
			{
				// Every KnockBackOnStomp within StompRadius is pushed, whatever the collider hit.
				// The stomp ends only if a receiver set EndsStomp on the shared stomp event.
				var hitColliders = Physics.OverlapSphere(transform.position, AttackController.StompRadius);
				for (int i = 0; i < hitColliders.Length; i++)
				{
					var knockbackOnStomp = hitColliders[i].GetComponent<KnockBackOnStomp>();
					if (knockbackOnStomp != null)
					{
						knockbackOnStomp.DoKnockBack(transform.position, AttackController.StompForce, AttackController.StompRadius);
					}
				}

				if (stompEvent.EndsStomp)
				{
					ActionState = PlayerActionState.None;
				}
			}

			// While burrowing, hits on surfaces other than the one being burrowed go to the burrow
			// motor, at most once every 0.1 s.
			if (ControllerState == PlayerControllerState.Burrowing &&
				hitCollider.gameObject != _burrowMotor.ActiveBurrowSurface &&
				Time.time >= _lastTimeCollision + _collisionTimer)
			{
				ActiveMotor.SendEvent(new BurrowStateEvent(hitCollider, point, normal));
				_lastGameObjectHit = hitCollider.gameObject;
				_lastTimeCollision = Time.time;
			}
		}

		private void Awake()
		{
			// The warp grounding mask has every layer that the physics matrix lets collide with
			// the Player layer, except Player itself.
			int playerLayer = LayerMask.NameToLayer("Player");
			int mask = 0;
			for (int i = 0; i < 32; i++)
			{
				if (i == playerLayer)
				{
					continue;
				}

				if (!Physics.GetIgnoreLayerCollision(playerLayer, i))
				{
					mask = mask | (1 << i);
				}
			}

			WarpToGroundLayerMask = mask;

			HasSetLastSpawnPosition = false;
			// Instance and the three lock managers are created here so other components and Start
			// can add locks before the first Update.
			Instance = this;
			GroundVelocity = Vector3.zero;
			_positionLockManager = new ExistenceLock(OnPositionLockStateChanged);
			_inputLockManager = new ExistenceLock(OnInputLockStateChanged);
			_temporary2DMovementLock = new ExistenceLock(OnTemporary2DMovementLockChanged);
			CheckpointManager.EnsureInstance();
			GameConfiguration.OnAllScenesLoaded += DoFadeIn;
		}

		private void OnEnable()
		{
		}

		private void OnDisable()
		{
			// Releases only the input lock owned by this component. Locks held by other owners
			// remain.
			RemoveInputLock(this);
		}

		private void OnDestroy()
		{
			GameConfiguration.OnAllScenesLoaded -= DoFadeIn;
			Instance = null;
		}

		/// <summary>
		/// Adds ReplaceProjectorWithDecal to each projector whose name contains a fixed text and
		/// that has none of the three handling components yet.
		/// </summary>
		private void HACKReplaceDropShadows()
		{
			foreach (var pro in UnityEngine.Object.FindObjectsOfType<Projector>())
			{
				if (pro.name.Contains("Blob Shadow") && pro.GetComponent<DisableProjectorAtRange>() == null &&
					pro.GetComponent<ReplaceProjectorWithDecal>() == null &&
					pro.GetComponent<ProjectedShadowController>() == null)
				{
					pro.gameObject.AddComponent<ReplaceProjectorWithDecal>();
				}
			}
		}

		private void FigureOutSpawnPosition()
		{
			// A checkpoint in the current persistent scene wins, except in the red-coin mode.
			// Otherwise the exit anchor of the last hub door entered is used if one exists. Either
			// way, the final position becomes the ground contact and spawn reference.
			if (CheckpointManager.HasCheckpoint && string.Equals(CheckpointManager.CheckpointScene, GameScenesInterface.PersistentLevelName, StringComparison.OrdinalIgnoreCase) && !(Game.ActiveMode is RedCoinModeController))
			{
				Warp(CheckpointManager.CheckpointPosition);
			}
			else
			{
				GameObject lastEnteredHubDoor;
				if (HubDoorsManager.Instance != null && HubDoorsManager.Instance.TryGetLastDoor(out lastEnteredHubDoor) && lastEnteredHubDoor != null)
				{
					var doorInfo = lastEnteredHubDoor.GetComponent<DoorInfo>();
					if (doorInfo != null && doorInfo.ExitAnchor != null)
					{
						Warp(doorInfo.ExitAnchor.position);
						doorInfo.NotifyPlayerSpawnedClose();
					}
				}
			}

			OverrideLastGroundContactPosition(this.Position);
			LastSpawnPosition = this.Position;
			HasSetLastSpawnPosition = true;
		}

		private bool _hasFinishedFadingIn;

		private IEnumerator Start()
		{
			HeadTransform = HelperFunctions.FindChildObjectRecursive(this.gameObject.transform, "Bone Head");

			// A profile with no lives left is given 5 before play starts.
			if (SuperLuckyRecordManager.Instance.ProfileStats != null)
			{
				if (SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.GetIntValue() <= 0)
				{
					SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.SetValue(5);
				}
			}

			// The walk speed and jump height are captured before any carryable changes them.
			// Update restores these values after a release.
			DefaultWalkSpeed = WalkSpeed;
			DefaultJumpHeight = NormalJumpHeight;

            Input = HelperFunctions.EnsureComponent<PlayerInputManager>(this);
			GlobalInputManager.LoadBindings();
			
			HACKReplaceDropShadows();
			if (VisualController != null)
			{
				VisualController.DrawBehindDisabler.RemoveLock(this);
			}

			AttackController = gameObject.GetComponentInChildren<PlayerAttackController>();
			CompanionManager = GetComponentInChildren<PlayerCompanionManager>();
			_stepEffects = GetComponentInChildren<PlayerStepEffects>();

			_smoothPhysics = GetComponent<AutomagicalSmoothPhysics>();

			Health = HelperFunctions.EnsureComponent<CharacterHealth>(this);
			PickupController = GetComponent<PickupController>();

			_burrowMotor = GetComponent<PlayerBurrowMotor>();

			_defaultSpinJumpHeight = SpinJumpHeight;

			_cancelJumpLayerMask = 1 << LayerMask.NameToLayer("OnlyCollidesWithBurrow");

			HelperFunctions.DelayAction(this, PlayerVisualController.ShowLives, 0.5f);

			// Removes any root camera named "Main Camera" and logs an error.
			var cameras = FindObjectsOfType<Camera>();
			for (int i = 0; i < cameras.Length; i++)
			{
				if (cameras[i].name == "Main Camera" && cameras[i].transform.parent == null)
				{
					DebugPlayful.LogError("There is an auto-created \"Main Camera\" in the scene! It shouldn't be here.");
					Destroy(cameras[i].gameObject);
				}
			}

			// Created here and not in Awake. MovePlayer and CheckGrounded use them, so movement
			// must not run before Start.
			_yVelocity = new ValueStats<float>();
			_velocityMagnitude = new ValueStats<float>();
			_groundVelocityMagnitude = new ValueStats<float>();

			// Experimental flags from the config turn on sprinting with a 1.5 speed multiplier and
			// the flying mode. Setting "noExperimentalFeatures" turns both off.
			if (!ConfigUtility.IsBoolSet("noExperimentalFeatures"))
			{
				if (ConfigUtility.IsBoolSet("hermes"))
				{
					SprintEnabled = true;

					var defaultMotor = GetComponent<PlayerDefaultMotor>();
					if (defaultMotor != null)
					{
						defaultMotor.SprintMultiplier = 1.5f;
					}
				}

				if (ConfigUtility.IsBoolSet("hoverFox"))
				{
					FlyingHackEnabled = true;
				}
			}

			LastSpawn = Time.time;

			DefaultLayerMask = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("DefaultAndCamera");
			// The initial states go through their setters, so change events fire and the Default
			// motor is activated.
			ControllerState = PlayerControllerState.Default;
			MoveState = PlayerMoveState.Grounded;
			_falling = false;

			TouchingGround = true;
			Events.RegisterEventHandler<BounceInteractionEvent>(OnBounceInteraction);
			Events.RegisterEventHandler<CollisionInteractionEvent>(OnCollisionInteractionEvent);
			Events.RegisterEventHandler<DamageInteractionEvent>(OnDamageInteraction);
			Events.RegisterEventHandler<PickupInteractionEvent>(OnPickupInteraction);
			Events.RegisterEventHandler<KnockbackInteractionEvent>(OnKnockbackInteraction);
			if (GameConfiguration.InVrCameraMode())
			{
				CameraMotor.WarpToTrack();
			}

			if (BodyCollider != null)
			{
				_initialBodyColliderHeight = BodyCollider.height;
			}

			if (Collider != null)
			{
				_initialColliderHeight = Collider.height;
			}

			GlobalEvents.Node.RegisterEventHandler<CompleteLevelEvent>(e => { MovementEnabled = false; });

			GroundTracker = HelperFunctions.EnsureComponent<GroundCollisionTracker>(this);
			Events.RegisterEventHandler<HealthStateChangeEvent>(OnHealthStateChange);
			Events.RegisterEventHandler<PickupController.ThrownEvent>(OnPickupThrown);
			Events.RegisterEventHandler<PlayerAimReticleInitializationEvent>(OnReticleInitialized);
			GlobalEvents.Node.SendStringEvent(PlayerCreatedEvent);
			if (CheckpointManager.HasTemporaryHealthState)
			{
				// A saved health of 0 would start the player dead, so it is replaced with maximum
				// health.
				int health = CheckpointManager.TemporaryHealthState;
				if (health == 0)
				{
					DebugPlayful.LogError("Got a \"Dead\" health state from checkpoint manager!");
					health = Health.MaxHealth;
				}
				Health.CurrentHealth = health;
			}

			InputLockAxisPosition = this.transform.position;

			HasFinishedSpawning = true;

			// Input and position stay locked from spawn until FadeInRoutine releases them.
			this.AddInputLock(this);
			this.AddPositionLock(this);
			
			// A level-configured shared trigger can force the death-fall sequence on the next
			// MovePlayer.
			SharedTrigger.Listen(this, SetInitiateDeathFallSequence, GameConfiguration.Instance.ActiveLevelSettings.InitiateDeathFallSequence);

			while (CameraMotor.Instance == null)
			{
				yield return null;
			}
		}

		private void OnReticleInitialized(PlayerAimReticleInitializationEvent e)
		{
			this.ReticleState = e.ReticleState;
		}

		/// <summary>
		/// Called from MovePlayer each frame while alive. It refreshes contacts, tracks the
		/// ground's speed, and decides TouchingGround and the move state, using grace periods
		/// around jumps and brief contact loss.
		/// </summary>
		private void CheckGrounded()
		{
			GroundTracker.UpdateContactPoints();
			if (GroundTracker.HasAnyContacts)
			{
				var totalSpeed = 0f;
				var totalValues = 0;

				// Ground speed is the mean of the magnitudes that _groundVelocityMagnitude still
				// tracks, along the current delta's direction. Tracked speeds 2, 4 and 6 give a
				// GroundVelocity of 4 along this frame's movement. A motionless ground gives zero.
				var delta = GroundTracker.GroundDelta / Time.deltaTime;
				var groundDeltaMagnitude = delta.sqrMagnitude;

				this._groundVelocityMagnitude.TrackStat(Mathf.Sqrt(groundDeltaMagnitude));

				foreach (var xzSpeed in this._groundVelocityMagnitude.Stats)
				{
					totalSpeed += xzSpeed;
					totalValues++;
				}

				if (totalValues > 0 && groundDeltaMagnitude > 0)
				{
					var averageSpeed = totalSpeed / totalValues;
					GroundVelocity = delta.normalized * averageSpeed;
				}
				else
				{
					GroundVelocity = Vector3.zero;
				}

				if (OnFlatGround)
				{
					_hasNormalJump = true;
				}
			}
			else
			{
				// With no contacts and no jump, upward speed is dropped.
				if (Velocity.y > 0 && JumpType == PlayerJumpType.None)
				{
					var vel = Velocity;
					vel.y = 0;
					Velocity = vel;
				}
			}

			// While sliding, only the tracker's slide contact decides Grounded or InAir, and the
			// rest of this method is skipped.
			if (ControllerState == PlayerControllerState.Sliding)
			{
				Vector3 tmp;
				var hasContact = GroundTracker.FindSlideContact(Position, out tmp);
				if (!hasContact)
				{
					MoveState = PlayerMoveState.InAir;
				}
				else
				{
					MoveState = PlayerMoveState.Grounded;
				}

				return;
			}

			// Ground contacts are ignored for 0.025 s after a jump, so the jump is not immediately
			// turned back into Grounded.
			if (Time.time > LastJump + MinTimeAfterJumpBeforeBeingGrounded)
			{
				if (GroundTracker.OnAnyGround)
				{
					// A FoxHole override keeps ground contact from setting TouchingGround.
					if (TopControllerOverride == null || TopControllerOverride.GetType() != typeof (FoxHole))
					{
						if (ControllerState != PlayerControllerState.Dead)
						{
							_lastGroundTraceContact = Time.time;
							OverrideLastGroundContactPosition(GroundTracker.GroundContactPosition);
						}

						TouchingGround = true;
						if (Velocity.y < 0)
						{
							JumpType = PlayerJumpType.None;
						}
					}
					else if (GroundedOrClimbing)
					{
						OverrideLastGroundContactPosition(this.transform.position);
					}
					else if ((Time.time > _lastGroundTraceContact + GroundGraceDuration))
					{
						TouchingGround = false;

						if (MoveState == PlayerMoveState.Grounded || MoveState == PlayerMoveState.OnSlope)
						{
							MoveState = PlayerMoveState.InAir;
						}
					}
				}
				else
				{
					if (GroundedOrClimbing)
					{
						OverrideLastGroundContactPosition(this.transform.position);
					}
					else if ((Time.time > _lastGroundTraceContact + GroundGraceDuration))
					{
						TouchingGround = false;

						if (MoveState == PlayerMoveState.Grounded || MoveState == PlayerMoveState.OnSlope)
						{
							MoveState = PlayerMoveState.InAir;
						}
					}
				}
			}
			else
			{
				TouchingGround = false;
			}

			if (TouchingGround)
			{
				if (_falling)
				{
					_falling = false;
					if (_stepEffects != null && MoveState != PlayerMoveState.Grounded)
					{
						_stepEffects.LandEvent();
					}
				}

				if (GroundTracker.OnAnyGround)
				{
					SurfaceNormal = GroundTracker.GroundNormal;
				}

				if (ActionState == PlayerActionState.Stomping)
				{
					ActionState = PlayerActionState.None;
				}

				if (MoveState != PlayerMoveState.Locked)
				{
					// Level ground only gives Grounded when vertical speed is under 0.1. Steep
					// ground gives OnSlope. A locked player's velocities are zeroed instead.
					if (GroundTracker.OnLevelGround && Velocity.y < 0.1f)
					{
						MoveState = PlayerMoveState.Grounded;
					}
					else if (GroundTracker.OnSteepGround)
					{
						MoveState = PlayerMoveState.OnSlope;
					}
				}
				else
				{
					Velocity = Vector3.zero;
					TargetVelocity = Vector3.zero;
				}

				// Moving platforms carry the player by their frame delta, with no step check.
				if (GroundTracker.ShouldMoveWithGroundDelta)
				{
					MovePosition(Position + GroundTracker.GroundDelta, false);
				}
			}
			else
			{
				// Moving into a wall in the air ends the jump type, so the MovePlayer arc floor
				// stops holding the player up.
				if (OnWall && Vector3.Dot(Velocity, WallNormal) < 0f)
				{
					this.JumpType = PlayerJumpType.None;
				}

				if (Velocity.y < 0)
				{
					_falling = true;
				}

				if (ControllerState == PlayerControllerState.OnWalkingWall)
				{
					OverrideLastGroundContactPosition(this.transform.position);
				}
			}
		}

		/// <summary>
		/// Velocity at the start of the jump plus gravity × modifier × time since the jump. With
		/// gravity (0,-10,0), modifier 1.45 and a Y speed of 10, after 0.5 s the Y component is
		/// 2.75. Motors that override gravity get the start velocity unchanged.
		/// </summary>
		public Vector3 GetCurrentProjectedVelocity()
		{
			return _lastJumpVelocity + (StateOverridesGravity ? Vector3.zero : Physics.gravity * _gravityModifier * (Time.time - LastJump));
		}

		/// <summary>
		/// A second bump while one is running is ignored. For surface bumps, input, jumping and
		/// rotation are blocked until EndBurrowBump runs after _burrowBumpDuration. NPC bumps only
		/// start the timer.
		/// </summary>
		public void BeginBurrowBump(bool hitNpc = false)
		{
			if (IsBurrowBumping)
			{
				return;
			}

			if (!hitNpc)
			{
				this.Input.InputEnabled = false;
				JumpEnabled = false;
				RotationLocked = true;
				VisualController.SetLookDirection(transform.forward);
			}

			LastBurrowBump = Time.time;
			HelperFunctions.DelayAction(this, EndBurrowBump, _burrowBumpDuration);
			IsBurrowBumping = true;
		}

		/// <summary>
		/// Restores input, jumping and rotation, and zeros horizontal motion so the player does not
		/// keep drifting from the bump.
		/// </summary>
		public void EndBurrowBump()
		{
			if (!IsBurrowBumping)
			{
				return;
			}

			this.Input.InputEnabled = true;
			JumpEnabled = true;
			RotationLocked = false;
			IsBurrowBumping = false;
			ClearHorizontalVelocity();
			SetTargetXZVelocity(Vector3.zero);
			VisualController.SetLookDirection(transform.forward);
		}

		public void JumpWithVelocity(Vector3 velocity, PlayerJumpType jumpType, bool overrideLocalVelocity = false, bool sendAttemptJumpEvent = true, bool isStrongPlatformJump = false)
		{
			// These resets happen before the checks below, so a refused jump still restores
			// default gravity and clears the tail-swipe combo.
			HasDonePartialJump = false;

			JumpOrigin = transform.position;
			ClearGravityModifier();
			this.AttackController.TailSwipeCombo = 0;

			if (ControllerState == PlayerControllerState.Dead || !MovementEnabled || ActionState == PlayerActionState.Stomping)
			{
				return;
			}

			var contactedCollider = GroundTracker.ContactCollider;

			// Listeners on the player, globally, and on the ground collider may cancel the jump.
			// When falling with no contact, a sphere cast up to 4 units down on the burrow-only
			// layer finds burrowable ground to notify and marks the next bounce strong.
			if (sendAttemptJumpEvent)
			{
				var attemptingJumpEvent = new PlayerControllerAttemptingJumpEvent(this, jumpType);
				var attemptingJumpEventNearby = new NearbyPlayerControllerAttemptingJumpEvent(this, jumpType);
				
				Events.SendEvent(attemptingJumpEvent);
				GlobalEvents.Node.SendEvent(attemptingJumpEvent);
				if (contactedCollider != null)
				{
					contactedCollider.SendEvent(attemptingJumpEvent);
				}
				else if (Velocity.y < 0)
				{
					RaycastHit hit;
					var hasBurrowGround = Physics.SphereCast(transform.position + Vector3.up * 1, 0.5f, Vector3.down, out hit, 4f, _cancelJumpLayerMask, QueryTriggerInteraction.Collide);
					if (hasBurrowGround)
					{
						hit.collider.SendEvent(attemptingJumpEventNearby);
						_nextBounceIsStrong = true;
					}
					else
					{
						_nextBounceIsStrong = false;
					}
				}

				if (attemptingJumpEvent.Canceled || attemptingJumpEventNearby.Canceled)
				{
					return;
				}
			}
			
			Input.ResetInputOnJump();

			_hasNormalJump = false;
			
			JumpType = jumpType;
			MoveState = PlayerMoveState.InAir;
			_falling = false;
			TouchingGround = false;
			BurrowExitJumpInitialVelocity = velocity;

			// Without override, the new horizontal motion is a quarter of the jump and three
			// quarters of the current motion. A jump of (4,10,0) from a velocity of (8,-2,0) gives
			// a horizontal (7,0,0), while Y comes only from the jump: 10.
			if (overrideLocalVelocity)
			{
				SetXZVelocity(velocity);
				SetTargetXZVelocity(velocity);
			}
			else
			{
				SetXZVelocity(velocity * 0.25f + Velocity * 0.75f);
				SetTargetXZVelocity(velocity * 0.25f + Velocity * 0.75f);
			}

			var yComponent = velocity.y;

			Velocity = LocalVelocity + Vector3.up * yComponent;

			SetJumpProjection();

			PreviousJumpType = jumpType;

			var jumpEvent = new PlayerControllerJumpEvent(this, velocity, contactedCollider, isStrongPlatformJump);
			Events.SendEvent(jumpEvent);
			GlobalEvents.Node.SendEvent(jumpEvent);
			if (contactedCollider != null)
			{
				contactedCollider.SendEvent(jumpEvent);
			}

			// Knockback jumps use up the double jump. Platform and creature bounces give it back,
			// except from muddy ground or in flying mode.
			if (JumpType == PlayerJumpType.Knockback)
			{
				DoubleJumpUsed = true;
			}
			else if (!FlyingHackEnabled)
			{
				if (!GroundTracker.SurfaceInfo.Type.Equals(SurfaceType.Muddy) &&
				    (jumpType == PlayerJumpType.PlatformBounce || jumpType == PlayerJumpType.CreatureBounce))
				{
					DoubleJumpUsed = false;
				}
			}

			if (jumpType != PlayerJumpType.SpinJump)
			{
				SpinJumpUsed = false;
			}

			// Contacts are cleared so this frame's ground hits do not immediately ground the
			// player again.
			GroundTracker.ClearContactPoints();
			Input.JumpDown = false;

			if (JumpType == PlayerJumpType.LedgeJump)
			{
				ReleaseXzLock();
			}
		}

		public void Jump(Vector3 direction, bool overrideLocalVelocity = false)
		{
			// The height is scaled by the surface's jump multiplier before it becomes a speed.
			// Sliding refuses the jump. Within _platformJumpButtonDelay of a weak bounce, the
			// stored strong-bounce force is used instead.
			var currentJumpHeight = NormalJumpHeight;
			var jumpMultiplier = this.GroundTracker.SurfaceInfo.JumpMultiplier;
			currentJumpHeight *= jumpMultiplier;
			var velocity = direction.normalized * CalculateJumpSpeed(currentJumpHeight);

			var desiredJumpType = PlayerJumpType.Normal;
			if (ControllerState == PlayerControllerState.Sliding)
			{
				return;
			}

			if (Time.time - _lastTimeWeakBounce < _platformJumpButtonDelay)
			{
				desiredJumpType = PlayerJumpType.PlatformBounce;
				velocity = _prevBounceStrongForce;
			}

			JumpWithVelocity(velocity, desiredJumpType, overrideLocalVelocity, true);
		}

		public void DoubleJump(Vector3 newLocalVelocity)
		{
			// Give the player a boost while additional control has elapsed
			var noDoubleJump = (Time.time - _lastTimeWeakBounce < _platformJumpButtonDelay);

			// The double jump is refused while ground is within MinHeightToDoubleJump below the
			// feet, unless the ground is steep or a platform-bounce window is open.
			if (!noDoubleJump && !GroundTracker.OnSteepGround && Physics.Raycast(transform.position + Vector3.up, Vector3.down, MinHeightToDoubleJump + 1, DefaultLayerMask))
			{
				return;
			}

			if (!FlyingHackEnabled)
			{
				DoubleJumpUsed = true;
			}

			var addedHeight = DoubleJumpHeight;
			// While rising, the remaining distance to the current apex is added. Jumping from
			// height 0 with an apex of 3.5, at height 2.5 the double jump climbs 1 + 1 = 2 units.
			var diff = LastJumpPosition.y + LastJumpHeight - transform.position.y;
			if (Velocity.y > 0)
			{
				addedHeight += diff;
			}

			// The horizontal part scales input by its own magnitude, WalkSpeed and the current
			// speed ratio, with a floor of 0.25. With full input at 3.75 of a 7.5 walk speed, it
			// gets 7.5 × 0.5 = 3.75.
			var newVelocity = Vector3.up * CalculateJumpSpeed(addedHeight) + Input.WorldSpaceInput * Input.WorldSpaceInput.magnitude * WalkSpeed * Mathf.Max(GetXZVelocity().magnitude / WalkSpeed, 0.25f);
			var dot = Vector3.Dot(Input.WorldSpaceInput, GetXZVelocity());
			// Input against the motion shrinks the horizontal part by 1 - |dot|, with a floor of
			// 0.25. The dot product uses raw vectors, so input (-1,0,0) against velocity (3,0,0)
			// gives -3 and uses the floor.
			if (dot < 0)
			{
				newVelocity.x *= Mathf.Max(1 - Mathf.Abs(dot), _minMultiplierDoubleJumpDot);
				newVelocity.z *= Mathf.Max(1 - Mathf.Abs(dot), _minMultiplierDoubleJumpDot);
			}

			VisualController.SetLookForward(Input.WorldSpaceInput);
			newLocalVelocity.y = 0;
			LocalVelocity = newLocalVelocity;

			var desiredJump = PlayerJumpType.Double;
			if (noDoubleJump)
			{
				desiredJump = PlayerJumpType.PlatformBounce;
				newVelocity = _prevBounceStrongForce;
				ResetJumps();
			}
			// Never reduces the current upward speed.
			newVelocity.y = Mathf.Max (Velocity.y, newVelocity.y);
			JumpWithVelocity(newVelocity, desiredJump, true);
		}

		public void SpinJump(bool useSpinJumpHeight = true, PlayerJumpType jumpType = PlayerJumpType.SpinJump)
		{
			// Repeated spin jumps shrink each time. A height of 0.75 becomes 0.5625 and then about
			// 0.42, until a jump of another type resets SpinJumpUsed.
			if (SpinJumpUsed)
			{
				SpinJumpHeight *= SpinJumpDiminishingReturnPercent;
				SpinJumpStopVelocityPercent *= SpinJumpDiminishingReturnPercent;
			}
			else
			{
				SpinJumpHeight = _defaultSpinJumpHeight;
				SpinJumpStopVelocityPercent = 1;
			}

			var jumpSpeed = useSpinJumpHeight ? SpinJumpHeight : 0;
			// Horizontal speed is quartered even when no spin jump follows.
			var newVelocity = LocalVelocity;
			newVelocity.x = newVelocity.x * 0.25f;
			newVelocity.z = newVelocity.z * 0.25f;
			LocalVelocity = newVelocity;

			var jumpVelocity = Vector3.up * CalculateJumpSpeed(jumpSpeed);
			// The spin jump only fires while falling, and it cancels all velocity before the
			// vertical boost.
			if (Velocity.y < 0)
			{
				SpinJumpUsed = true;
				jumpVelocity.x = 0;
				jumpVelocity.z = 0;

				ClearVelocity();

				JumpWithVelocity(jumpVelocity, jumpType, true);
			}
		}

		public void FanJump(float upwardsSpeed)
		{
			// Held objects are dropped at once before the fan lifts the player.
			if (PickedUpObject != null)
			{
				TryDropPickup(false, true);
			}

			JumpWithVelocity(Vector3.up * upwardsSpeed, PlayerJumpType.Fan, false);
		}

		public void ForceJump(Vector3 direction)
		{
			JumpWithVelocity(direction * CalculateJumpSpeed(NormalJumpHeight), PlayerJumpType.ForcedJump, true);
		}

		public void ForceJumpWithVelocity(Vector3 velocity, PlayerJumpType jumpType = PlayerJumpType.ForcedJump)
		{
			JumpWithVelocity(velocity, jumpType, true);
		}

		public void BounceOffCreature()
		{
			// Stomping ends the stomp. The bounce height is NormalJumpHeight when the attack
			// controller still reports a stomp, and CreatureBounceHeight otherwise.
			if (AttackController.IsStomping)
			{
				ActionState = PlayerActionState.None;
			}

			if (AttackController.IsStomping)
			{
				JumpWithVelocity(Vector3.up * CalculateJumpSpeed(NormalJumpHeight), PlayerJumpType.CreatureBounce, false);
			}
			else
			{
				var jumpSpeed = CalculateJumpSpeed(CreatureBounceHeight);
				JumpWithVelocity(Vector3.up * jumpSpeed, PlayerJumpType.CreatureBounce, false);
			}

			StartCoroutine(Input.RumbleForSeconds(0.4f, 0.15f));
		}

		public void BounceOffSurface(Vector3 velocity, bool overrideLocalVelocity = true)
		{
			JumpWithVelocity(velocity, PlayerJumpType.PlatformBounce, overrideLocalVelocity, true);
		}

		public void Jump(bool overrideLocalVelocity = false)
		{
			Jump(Vector3.up, overrideLocalVelocity);
		}

		public static bool IsHolding(Transform transform)
		{
			return Instance != null && Instance.PickupController != null && Instance.PickupController.IsHolding(transform);
		}

		public bool PickUpObject(Transform trans)
		{
			// Needs a pickup controller with empty hands and a state CanPickupObject allows. The
			// double and spin jumps are restored before the pickup.
			if (PickupController != null && PickupController.PickedUpObject == null && CanPickupObject(trans))
			{
				ResetJumps();
				return PickupController.PickUp(trans);
			}

			return false;
		}

		private bool CanPickupObject(Transform trans)
		{
			return ActionState != PlayerActionState.Stomping &&
			       !IsCrouching &&
				   ControllerState != PlayerControllerState.OnWalkingWall &&
					!IsDead;
		}

		public bool TryDropPickup(bool behind = false, bool immediateDrop = false)
		{
			return PickupController != null && PickupController.TryDrop(true, behind, immediateDrop);
		}

		public void UsePickup()
		{
			if (PickupController != null)
			{
				PickupController.UsePickup();
			}
		}

		/// <summary>
		/// The generic throw voice plays only when the held object has no throwable voice effects
		/// of its own.
		/// </summary>
		private void OnPickupThrown(PickupController.ThrownEvent e)
		{
			AimableThrowable throwable = PickedUpObject != null ? PickedUpObject.GetComponent<AimableThrowable>() : null;
			if (throwable == null || (string.IsNullOrEmpty(throwable.PlayerVoxEffectThrowNear) && string.IsNullOrEmpty(throwable.PlayerVoxEffectThrowFar)))
			{
				EffectUtil.PlayEffect(this, "Vox_Throw", true, false);
			}
		}

		public void TailSwipe(Vector3 requiredDirection = default(Vector3))
		{
			AttackController.TailSwipe(requiredDirection);
		}

		public void ResetJumps()
		{
			DoubleJumpUsed = false;
			SpinJumpUsed = false;
		}

		/// <summary>
		/// The bottom of each collider stays fixed: the centre moves by half the height change.
		/// Going from 2 to 1.2 moves the centre down 0.4.
		/// </summary>
		private void SetColliderHeight(float newHeightScale)
		{
			if (Collider != null)
			{
				var heightDelta = _initialColliderHeight * newHeightScale - Collider.height;
				Collider.height = _initialColliderHeight * newHeightScale;
				Collider.center += Vector3.up * heightDelta * 0.5f;
			}

			if (BodyCollider != null)
			{
				var heightDelta = _initialBodyColliderHeight * newHeightScale - BodyCollider.height;
				BodyCollider.height = _initialBodyColliderHeight * newHeightScale;
				BodyCollider.center += Vector3.up * heightDelta * 0.5f;
			}
		}

		/// <summary>
		/// A held object must be dropped first. If it cannot be dropped, the player does not
		/// crouch.
		/// </summary>
		private void BeginCrouching()
		{
			if (PickedUpObject != null)
			{
				if (!TryDropPickup())
				{
					return;
				}
			}

			if (!IsCrouching)
			{
				IsCrouching = true;
				SetColliderHeight(BodyColliderCrouchScale);
			}
		}

		public void StopCrouching()
		{
			if (IsCrouching)
			{
				IsCrouching = false;
				SetColliderHeight(1);
			}
		}

		public void EndStomp()
		{
			if (ActionState == PlayerActionState.Stomping)
			{
				ActionState = PlayerActionState.None;
			}
		}

		private void ClearHorizontalVelocity()
		{
			LocalVelocity = Vector3.zero;
			var vel = Velocity;
			vel.x = vel.z = 0;
			Velocity = vel;
		}

		public void SetGravityModifier(float value)
		{
			_gravityModifier = value;
		}

		public void ClearGravityModifier()
		{
			_gravityModifier = _defaultGravityModifier;
		}

		/// <summary>
		/// The Pusher rigidbody follows the player in the physics step. Its position is the
		/// reference MoveColliderAndFixTunneling compares against.
		/// </summary>
		private void FixedUpdate()
		{
			if (Pusher != null && Pusher.gameObject.activeSelf)
			{
				Pusher.MovePosition (Position);
				Pusher.velocity = Velocity;
			}
		}

		public void Update()
		{
			// While dead, only a fall death keeps moving, and temporary 2D locks are dropped.
			// Nothing else runs.
			if (IsDead)
			{
				if (CurrentDeathType == DeathType.Fall)
				{
					MovePlayer();
				}
				if (_temporary2DMovementLock.IsLocked)
				{
					_temporary2DMovementLock.RemoveAllLocks();
				}

				return;
			}

			_positionLockManager.CheckLocks();
			_inputLockManager.CheckLocks();

			if ( !this.DivePrimed && !this.Input.BurrowPressed && !this.IsBurrowDiving)
			{
				this.DivePrimed = true;
			}

			// An upright walking wall has an alternate contact normal with Y within 0.1 of zero.
			// Falling into it in the air, when not stomping, enters OnWalkingWall.
			var altInfo = GroundTracker.AltSurfaceInfo;
			var isOnUprightWalkingWall = altInfo.IsWalkingWall && GroundTracker.AltNormal.y > -0.1f && GroundTracker.AltNormal.y < 0.1f;
			if (isOnUprightWalkingWall)
			{
				var playerOnWallHorizontally = MoveState == PlayerMoveState.InAir && Velocity.y < 0;
				if (playerOnWallHorizontally && !AttackController.IsStomping)
				{
					ControllerState = PlayerControllerState.OnWalkingWall;
					OverrideLastGroundContactPosition(this.transform.position);
				}
			}
			else if (ControllerState == PlayerControllerState.OnWalkingWall)
			{
				// Staying on the wall needs a walking-wall surface within 0.5 ahead, cast from
				// 0.25 up and ignoring this object's layer. Otherwise only MoveState becomes
				// InAir.
				var ray = new Ray(transform.position + (Vector3.up * 0.25f), transform.forward);
				RaycastHit hit;
				var isStillWalking = false;
				if (Physics.Raycast(ray, out hit, 0.5f, ~(1 << gameObject.layer)))
				{
					var surface = HelperFunctions.GetSurfaceSettings(hit.transform);
					if (surface.IsWalkingWall)
					{
						isStillWalking = true;
					}
				}

				if (!isStillWalking)
				{
					MoveState = PlayerMoveState.InAir;
				}
			}

			// Carryable limits are applied every frame while carrying. After release they are
			// restored once, only for values that carryable changed, and both jump permissions are
			// switched back on.
			if (_activeCarryable != null && _applyingCarryableModifiers)
			{
				if (_activeCarryable.SlowMovement)
				{
					WalkSpeed = HeavyPickupWalkSpeed;
				}

				if (_activeCarryable.LowJump)
				{
					NormalJumpHeight = HeavyJumpHeight;
				}

				DoubleJumpEnabled = _activeCarryable.CanDoubleJump;
				JumpEnabled = _activeCarryable.CanJump;
			}
			else if (_activeCarryable == null && _applyingCarryableModifiers)
			{
				_applyingCarryableModifiers = false;
				if (_lastActiveCarryable == null || _lastActiveCarryable.SlowMovement)
				{
					WalkSpeed = DefaultWalkSpeed;
				}

				if (_lastActiveCarryable == null || _lastActiveCarryable.LowJump)
				{
					NormalJumpHeight = DefaultJumpHeight;
				}

				DoubleJumpEnabled = true;
				JumpEnabled = true;
			}

			// The motor reads input only without overrides and while input and movement are
			// enabled. The Flyby state always reads input.
			if (ActiveMotor != null && !UnderExternalControl)
			{
				if ((Input.InputEnabled && MovementEnabled) || ControllerState == PlayerControllerState.Flyby)
				{
					ActiveMotor.EvaluateInput();
				}
			}

			// A damaging surface sends 1 point of damage every frame while the player is not
			// invulnerable.
			if (!Health.Invulnerable && GroundTracker.SurfaceInfo.IsDamaging)
			{
				Events.SendEvent(new DamageInteractionEvent(null, DamageType.Default, 1, DeathType.Damage));
			}

			MovePlayer();

			if (GroundedOrClimbing)
			{
				LastStableGroundPosition = transform.position;
			}
		}

		readonly float _pushingVelDiffThreshold = 5;
		float _nextLogPlayerMoveStatsTime = 0;
		
		[System.Diagnostics.Conditional("DEV_MODE")]
		void LogPlayerMovementStatistics()
		{
			if (LogPlayerMovementStats && Time.time > _nextLogPlayerMoveStatsTime)
			{
				_nextLogPlayerMoveStatsTime = Time.time + 0.25f;

			}
		}

		private static readonly string JinxBossFightSceneName = "SP_Boss_01";
		private static readonly string ButonsBossFightRemixScene = "FTON_Combat_Remix_Butons"; // Butons Boss Fight
		
		public void MovePlayer()
		{
			var currentTime = Time.time;
			var deltaTime = Time.deltaTime;
			// A paused frame does nothing, which also keeps later divisions by deltaTime safe.
			if (deltaTime <= 0.0f)
			{
				return;
			}

			LastPlayerPosition = this.Position;

			if (!IsDead)
			{
				CheckGrounded();

				// A burrow jump turns into a normal jump at its apex and marks the fall.
				if (JumpType == PlayerJumpType.BurrowJump && Velocity.y < 0)
				{
					JumpType = PlayerJumpType.Normal;
					BurrowExitJumpFalling = true;
				}

				// Kill Player if going to lower than gameConfig:deathY
				if (!_isDoingFallRespawnSequence && GameConfiguration.Instance != null && GameConfiguration.Instance.ActiveLevelSettings != null)
				{
					// The shared-trigger flag also starts this, at any height.
					if (this.gameObject.transform.position.y < GameConfiguration.Instance.ActiveLevelSettings.DeathY || _forceInitiateDeathFallSequence)
					{
						// If the player has only 1 heart left or lives are turned on in this level then just kill the player
						if (this.Health.CurrentHealth == 1 || GameConfiguration.Instance.ActiveLevelSettings.KillPlayerOnDeathFall)
						{
							this.Kill(DamageType.BottomlessPit, DeathType.Fall);
						}
						else
						{
							// The respawn target starts at the last spawn, is replaced by a
							// checkpoint when one exists, and then by the nearest waypoint if that
							// is closer to the player.
							var spawnTargetPos = this.LastSpawnPosition;
							
							if (CheckpointManager.HasCheckpoint)
							{
								spawnTargetPos = CheckpointManager.CheckpointPosition;
							}

							var nearest = WaypointManager.GetNearestWaypoint();
							if (nearest != Vector3.negativeInfinity && Vector3.SqrMagnitude(this.transform.position - nearest) < Vector3.SqrMagnitude(this.transform.position - spawnTargetPos))
							{
								spawnTargetPos = nearest;
							}

							// In two scenes matched by name, a target with no ground within 4
							// below is shifted 5 along Z. If still nothing is hit below, it is
							// raised 4.
							if (string.Compare(GameScenesInterface.InternalLevelName, JinxBossFightSceneName, StringComparison.OrdinalIgnoreCase) == 0 ||
								string.Compare(GameScenesInterface.InternalLevelName, ButonsBossFightRemixScene, StringComparison.OrdinalIgnoreCase) == 0)
							{
								if (!Physics.Raycast(spawnTargetPos, Vector3.down, 4))
								{
									spawnTargetPos.z += 5;
									if (!Physics.Raycast(spawnTargetPos, Vector3.down))
									{
										spawnTargetPos.y += 4;
									}
								}
							}
							StartCoroutine(this.FallRespawnSequence(spawnTargetPos));

                            _forceInitiateDeathFallSequence = false;
						}

						// The rest of the frame is skipped once death or respawn has started.
						return;
					}
				}

				// LocalVelocity is rebuilt from the horizontal part of Velocity every frame, so
				// SetXZVelocity only lasts until then.
				var newVelocity = Velocity;
				newVelocity.y = 0;
				LocalVelocity = newVelocity;

				// If it's time to end the stomp...
				if ((currentTime > _actionEndTime && ActionState != PlayerActionState.Stomping) ||
					(ActionState == PlayerActionState.Stomping && TouchingGround))
				{
					ActionState = PlayerActionState.None;
					// Setting the end time to float.MaxValue stops the timed branch from firing
					// again, so later action ends come from stomp landings or other callers.
					_actionEndTime = float.MaxValue;
				}

				// A wall only counts when there is no ground within MinWallHeight (1.75) below.
				if (GroundTracker.TouchingWall)
				{
					if (!Physics.Raycast(transform.position, Vector3.down, MinWallHeight, DefaultLayerMask))
					{
						OnWall = true;
					}
				}
				else
				{
					OnWall = false;
				}

				WallNormal = GroundTracker.WallNormal;

				// A stomp drops horizontal motion. Hovering before the stomp holds the player at
				// zero vertical speed. After that the player is driven down at StompSpeed.
				if (ActionState != PlayerActionState.None)
				{
					if (ActionState == PlayerActionState.Stomping)
					{
						LocalVelocity = Vector3.zero;
					}

					if (AttackController.HoveringForStomp)
					{
						Velocity = LocalVelocity;
					}
					else if (ActionState == PlayerActionState.Stomping && Velocity.y > -AttackController.StompSpeed)
					{
						Velocity = Vector3.down * AttackController.StompSpeed;
					}
				}

				if (!UnderExternalControl && !Frozen)
				{
					// Crouching is driven by the stomp button while grounded. Any other frame
					// stands the player back up.
					if (CrouchEnabled && Input.StompPressed && MoveState == PlayerMoveState.Grounded)
					{
						BeginCrouching();
					}
					else
					{
						StopCrouching();
					}

					if (ActiveMotor != null && ActiveMotor.enabled && MovementEnabled)
					{
						// A motor that returns true has handled the whole frame. Gravity,
						// knockback, axis locks, movement and stat tracking below are all skipped.
						if (ActiveMotor.ApplyMotor())
						{
							return;
						}
					}
				}

				var newLocalVelocity = LocalVelocity;
				newLocalVelocity.y = Velocity.y;
				// Stomping, except in forced jumps, caps upward speed and horizontal speed at
				// MaximumJumpSpeedWhileStomping (20).
				if (JumpType != PlayerJumpType.ForcedJump && ActionState == PlayerActionState.Stomping)
				{
					var yComponent = Math.Min(newLocalVelocity.y, MaximumJumpSpeedWhileStomping);
					newLocalVelocity.y = 0;
					if (newLocalVelocity.sqrMagnitude > MaximumJumpSpeedWhileStomping * MaximumJumpSpeedWhileStomping)
					{
						newLocalVelocity = Vector3.ClampMagnitude(newLocalVelocity, MaximumJumpSpeedWhileStomping);
					}

					newLocalVelocity.y = yComponent;
				}

				if (OnWall && newLocalVelocity.y < 0 && ActionState == PlayerActionState.None)
				{
					// Sliding down a wall resists part of gravity. With gravity -10, modifier
					// 1.45, ratio 0.5 and a 0.02 s frame, 0.145 upward is added, and the result is
					// held between -4 and 0.
					newLocalVelocity -= Physics.gravity * _gravityModifier * WallSlideGravityResistanceRatio * Time.deltaTime;
					newLocalVelocity.y = Mathf.Clamp(newLocalVelocity.y, MinWallSlideSpeed, 0);
				}

				if (MoveState == PlayerMoveState.InAir && ActionState == PlayerActionState.None && JumpType != PlayerJumpType.ForcedJump)
				{
					if (JumpType != PlayerJumpType.None)
					{
						// During a jump, vertical speed may not drop below the projected arc, so
						// the jump keeps its ballistic shape until something re-projects it.
						var targetJumpSpeed = GetCurrentProjectedVelocity().y;
						newLocalVelocity.y = Math.Max(newLocalVelocity.y, targetJumpSpeed);
					}
				}
				else if (MoveState == PlayerMoveState.Grounded && ControllerState != PlayerControllerState.Sliding)
				{
					// Grounded, the player may not rise faster than 0.1, except while sliding.
					newLocalVelocity.y = Mathf.Min(newLocalVelocity.y, 0.1f);
				}

				// Terminal fall speed, -8 by default.
				newLocalVelocity.y = Mathf.Max(newLocalVelocity.y, MinimumFallSpeed);
				Velocity = newLocalVelocity;

				if (_smoothPhysics != null)
				{
					_smoothPhysics.TrackedTransform = GroundTracker.TrackableTransform;
				}
			}
			else
			{
				if (CurrentDeathType == DeathType.Fall)
				{
					// Fall deaths keep falling under gravity with the same terminal speed, and
					// still collide through MovePosition.
					var newVelocity = Velocity + Physics.gravity * _gravityModifier * Time.deltaTime;
					newVelocity.y = Mathf.Max(newVelocity.y, MinimumFallSpeed);
					Velocity = newVelocity;
					var newPos = Position + Velocity * Time.deltaTime;
					MovePosition(newPos);
				}

				return;
			}

			if (MovementEnabled)
			{
				var oldPosition = Position;
				if (!StateOverridesGravity)
				{
					// Gravity applies unless the motor overrides it. An airborne tail swipe holds
					// vertical speed at zero until its hover is used up.
					Velocity += Physics.gravity * _gravityModifier * deltaTime;
					
					// Give the player a little AGRAVITY in the air after a tailswipe bounce
					if (MoveState == PlayerMoveState.InAir && ActionState == PlayerActionState.TailSwipe && !_hasReceivedAirTailswipeAntigravity)
					{
						Velocity.y = 0;
					}
				}

				if (currentTime < _knockbackEndTime && _currentKnockbackPushDuration > 0)
				{
					// A ground knockback that lifts the player into the air is cancelled along
					// with horizontal motion.
					if (_knockbackWasInAir == false && MoveState == PlayerMoveState.InAir)
					{
						_knockbackEndTime = 0;
						ClearHorizontalVelocity();
					}
					else
					{
						var repelVector = this.transform.position - _repelPosition;

						// The push speed falls by the starting speed divided by the duration each
						// second: 9 over 0.6 s loses 15 per second. The push stops once the player
						// is more than distance + 1 from the repel point.
						_currentKnockbackPushSpeed -= _knockbackPushSpeed * (1f / _currentKnockbackPushDuration) * deltaTime;
						if (_currentKnockbackPushSpeed > 0)
						{
							if (repelVector.magnitude < (_currentKnockbackPushDistance + 1.0f))
							{
								repelVector.Normalize();
								if (!_knockbackReturnControlTime)
								{
									Velocity = repelVector * _currentKnockbackPushSpeed;
								}
								else
								{
									Velocity += repelVector * _currentKnockbackPushSpeed;
								}
							}
							else
							{
								_knockbackReturnControlTime = true;
							}
						}
					}
				}

				// An active XZ lock keeps only the horizontal velocity along its direction.
				// Otherwise 2D levels keep only the part along the configured axis (x, 0, y).
				// Vertical speed is preserved in both cases.
				if (currentTime < _xzLockReleaseTime)
				{
					var velocityCopy = Velocity;
					Velocity = Vector3.Project(velocityCopy, _xzLockDirection);
					Velocity = new Vector3(Velocity.x, velocityCopy.y, Velocity.z);
				}
				else if (GameConfiguration.Instance.ActiveLevelSettings != null && Use2DMovement())
				{
					var axisLock = GameConfiguration.Instance.ActiveLevelSettings.XzInputAxisLock;
					var velocityCopy = Velocity;
					Velocity = Vector3.Project(velocityCopy, new Vector3(axisLock.x, 0, axisLock.y));
					Velocity = new Vector3(Velocity.x, velocityCopy.y, Velocity.z);
				}

				// Dash jumps move at exactly WalkSpeed along the current horizontal direction, or
				// along the facing when still, keeping vertical speed.
				if (JumpType == PlayerJumpType.DashJump)
				{
					var velCopy = Velocity;
					var currY = Velocity.y;
					velCopy.y = 0;
					if (velCopy.magnitude > 0)
					{
						Velocity = velCopy.normalized * WalkSpeed;
					}
					else
					{
						Velocity = transform.forward * WalkSpeed;
					}

					if (JumpType == PlayerJumpType.DashJump)
					{
						Velocity += Vector3.up * currY;
					}
				}

				var newPos = Position + Velocity * deltaTime;

				MovePosition(newPos);

				var stuckInPlace = false;
				// Ending above the intended height marks the player as stuck, and the first such
				// frame is timed.
				if (Position.y > newPos.y)
				{
					var lowestY = Position.y;
					stuckInPlace = true;
					_lastStuckY = lowestY;
				}

				if (stuckInPlace && !_wasStoppedFromFalling)
				{
					_wasStoppedFromFallingTime = Time.time;
				}

				_wasStoppedFromFalling = stuckInPlace;

				// On ground or slope, horizontal speed is clamped to what the move achieved.
				// Velocity 7.5 into a wall that allowed 0.05 in a 0.02 s frame becomes 2.5.
				if (MoveState == PlayerMoveState.Grounded || MoveState == PlayerMoveState.OnSlope)
				{
					var movementMade = Position;
					var actualDelta = movementMade - oldPosition;
					actualDelta.y = 0;

					var velCopy = Velocity;
					velCopy.y = 0;

					var speed = actualDelta.magnitude / Time.deltaTime;

					var vel = Velocity;

					//if we can trace down and there is no ground below us, and we are above with a delta > 0, fall
					if (movementMade.y > (newPos.y + 0.01f) && vel.y < 0 && GroundTracker.OnAnyGround && !IsBurrowing)
					{
						vel.y = -0.1f;
					}

					if (vel.sqrMagnitude > 0.1f && velCopy.sqrMagnitude > speed * speed)
					{
						velCopy = Vector3.ClampMagnitude(velCopy, speed);
						var newYVelocity = vel.y;
						vel = velCopy;
						vel.y = newYVelocity;
					}

					Velocity = vel;
				}

				var shouldSlip = false;
				// Slipping needs uneven ground, a normal or alternate contact, a surface that
				// allows sliding, and no unspent air tail swipe.
				if (!GroundTracker.OnLevelGround)
				{
					if (MoveState == PlayerMoveState.Grounded ||
						MoveState == PlayerMoveState.InAir ||
						MoveState == PlayerMoveState.OnSlope)
					{
						if (ActionState != PlayerActionState.TailSwipe || _hasReceivedAirTailswipeAntigravity)
						{
							shouldSlip = GroundTracker.HasContact || GroundTracker.HasAltContact;
							
							// Only slip when the surface allows sliding
							bool shouldSlideIfConditionsMet = false;
							if (GroundTracker.SurfaceInfo != null)
							{
								shouldSlideIfConditionsMet |= GroundTracker.SurfaceInfo.AllowSlide;
							}
							if (GroundTracker.AltSurfaceInfo != null)
							{
								shouldSlideIfConditionsMet |= GroundTracker.AltSurfaceInfo.AllowSlide;
							}
							if (!shouldSlideIfConditionsMet)
							{
								shouldSlip = false;
							}
						}
					}
				}

				if (shouldSlip)
				{
					// If trace normal is  steep (The player is jumping UP a steep hill, generally) then no need to see
					// if we're falling or w/e.
					if (GroundTracker.HasTraceContact && GroundTracker.BestTraceVertical.y >= 0.64f)
					{
						shouldSlip = false;
					}
					else if (GroundTracker.HasAltContact && GroundTracker.AltContact.GlobalNormal.y < -0.1f)
					{
						shouldSlip = false;
					}
				}

				// lock the player on a steep slope
				if (shouldSlip && Velocity.y <= 0)
				{
					// The first slip frame starts from the current fall speed only.
					if (!_wasSlipping)
					{
						_wasSlipping = true;
						_slipVelocity.Set(0, Velocity.y, 0);
					}

					// Need to project onto GROUND normal, re-angle to the best fitting XZ plane depending on the normal
					var perpGroundNormal = _lastSlopeNormal;
					perpGroundNormal.y = 0;
					perpGroundNormal.Normalize();
					var anchorCircularClampedPlane = GroundCollisionTracker.GetRotationPlaneFromNormal(_lastSlopeNormal);
					// The slip velocity moves toward MaximumSlipSpeed downhill at SlipAcceleration
					// per second. With both at 10, it reaches full speed in one second.
					_slipVelocity = Vector3.MoveTowards(_slipVelocity, anchorCircularClampedPlane * perpGroundNormal * MaximumSlipSpeed, SlipAcceleration * Time.deltaTime);
					Velocity.y = -1e-45f;

					// The slip move bypasses step checks. Vertical velocity is set to a negative
					// value as close to zero as a float allows.
					MovePosition(Position + _slipVelocity * deltaTime, false);
				}
				else if (_wasSlipping)
				{
					// On leaving a slip, the whole slip velocity is kept with no jump, and only
					// its horizontal part during a double jump. Other jump types drop it.
					_wasSlipping = false;

					if (JumpType == PlayerJumpType.None)
					{
						Velocity += _slipVelocity;
					}
					else if (JumpType == PlayerJumpType.Double)
					{
						Velocity.x += _slipVelocity.x;
						Velocity.z += _slipVelocity.z;
					}

					_slipVelocity.Set(0, 0, 0);
				}
			}
			else
			{
				_slipVelocity.Set(0, 0, 0);
			}

			// Level axis locks pin X when the axis has no X part, or Z when it has no Y part, to
			// InputLockAxisPosition. Temporary locks project onto the axis through their stored
			// origin.
			if (!_temporary2DMovementLock.IsLocked && Use2DMovement())
			{
				if (MathUtility.Approximately(GameConfiguration.Instance.ActiveLevelSettings.XzInputAxisLock.x, 0, 0.0000001f))
				{
					transform.position = new Vector3(InputLockAxisPosition.x, transform.position.y, transform.position.z);
				}
				else if (MathUtility.Approximately(GameConfiguration.Instance.ActiveLevelSettings.XzInputAxisLock.y, 0, 0.0000001f))
				{
					transform.position = new Vector3(transform.position.x, transform.position.y, InputLockAxisPosition.z);
				}
			}
			else if (_temporary2DMovementLock.IsLocked && Use2DMovement() && GameConfiguration.Instance != null && GameConfiguration.Instance.ActiveLevelSettings != null)
			{
				var lockVector3 = new Vector3(GameConfiguration.Instance.ActiveLevelSettings.XzInputAxisLock.x, 0, GameConfiguration.Instance.ActiveLevelSettings.XzInputAxisLock.y);
				var projectedPosition = Vector3.Project(transform.position - _temporary2DMovementOrigin, lockVector3) + _temporary2DMovementOrigin;
				transform.position = new Vector3(projectedPosition.x, transform.position.y, projectedPosition.z);
			}

			_yVelocity.ClearStaleStats();
			_velocityMagnitude.ClearStaleStats();

			// The Y speed and squared speed are recorded each frame for LowestRecentYVelocity.
			_yVelocity.TrackStat(Velocity.y);
			_velocityMagnitude.TrackStat(Velocity.sqrMagnitude);
		}

		public bool IsFalling()
		{
			// The && chain binds tighter than ||, so burrow diving always counts as falling.
			return !CanJump &&
				   GroundTracker != null &&
				   !GroundTracker.OnLevelGround &&
				   !OnWall &&
				   ControllerState != PlayerControllerState.OnWalkingWall &&
				   !IsBurrowing &&
			       !IsBurrowBumping &&
				   JumpType != PlayerJumpType.BurrowBounce ||
				   IsBurrowDiving;
		}

		public bool IsJumping()
		{
			return !OnWall && !GroundTracker.OnAnyGround && ControllerState != PlayerControllerState.OnWalkingWall && Velocity.y >= 0;
		}

		/// <summary>
		/// Asks the active motor first and falls back to the transform's position. An ActiveMotor
		/// is required.
		/// </summary>
		public Vector3 GetBestTargetingPosition(float deltaTime = 0)
		{
			Vector3 outPos;
			if (ActiveMotor.GetBestTargetingPosition(out outPos))
			{
				return outPos;
			}

			return base.gameObject.transform.position;
		}

		/// <summary>
		/// Leads the target along horizontal local velocity. Velocity (2,0,0) with a projection
		/// time of 0.5 adds 1 on X, and variance then adds a random horizontal offset of that
		/// length.
		/// </summary>
		public Vector3 GetTargetingPositionWithVariance(float projectionTime = 0, float variance = 0f)
		{
			var position = this.gameObject.transform.position;
			if (projectionTime > 0.0f)
			{
				var velocity = this.LocalVelocity;
				velocity.y = 0.0f;
				position += velocity * projectionTime;
			}
			if (variance > 0.0f)
			{
				var varianceVector = Quaternion.AngleAxis(UnityEngine.Random.value * 360.0f, Vector3.up) * Vector3.forward;
				varianceVector *= variance;
				position += varianceVector;
			}
			return position;
		}

		public Vector3 GetControllerPosition()
		{
			var overrideController = TopControllerOverride;
			return overrideController != null ? overrideController.transform.position : this.transform.position;
		}

		public bool CanSquishEnemies()
		{
			return _canSquishEnemies;
		}

		public void SetCanSquishEnemies(bool canSquish)
		{
			_canSquishEnemies = canSquish;
		}

		public void DoSwipeReaction(Transform repelFrom, SwipeResultReaction swipeResultReaction)
		{
		}

		/// <summary>
		/// ReverseVelocity flips local velocity and world X and Z but keeps Y: (2,3,1) becomes
		/// (-2,3,-1). A light push does nothing during a running knockback, and in the air it only
		/// stops horizontal motion.
		/// </summary>
		public void RepelFrom(Transform repelFrom, SwipeResultReaction swipeResultReaction)
		{
			if (swipeResultReaction == SwipeResultReaction.None)
			{
				return;
			}

			if (swipeResultReaction == SwipeResultReaction.PushBackLight)
			{
				if (Time.time < _knockbackEndTime)
				{
					return;
				}

				if (MoveState == PlayerMoveState.InAir)
				{
					ClearHorizontalVelocity();
					return;
				}
			}
			else if (swipeResultReaction == SwipeResultReaction.ReverseVelocity)
			{
				LocalVelocity = -LocalVelocity;
				var newTargetVelocity = -Velocity;
				newTargetVelocity.y = -newTargetVelocity.y;
				Velocity = newTargetVelocity;

				return;
			}

			// The repel point sits one unit toward the source, or straight ahead when the source
			// is mostly in front. It is then lowered 3 units (2 in the air), so MovePlayer's push
			// also lifts the player.
			var repelVector = repelFrom.position - this.transform.position;
			repelVector.Normalize();
			repelVector.y = 0.1f;
			repelVector.Normalize();

			_repelPosition = this.transform.position + repelVector.normalized;
			if (Vector3.Dot(repelVector.normalized, transform.forward) > 0.5f)
			{
				_repelPosition = this.transform.position + (transform.forward);
			}

			_knockbackReturnControlTime = false;
			_knockbackPushSpeed = KnockbackPushSpeed;
			_currentKnockbackPushDistance = KnockbackPushDistance;
			_currentKnockbackPushDuration = KnockbackPushDuration;
			_knockbackWasInAir = false;

			float multiplier = 1.0f;

			// Air pushes use a quarter of distance, duration and speed (0.375, 0.15 s, 2.25).
			// Light ground pushes use half (0.75, 0.3 s, 4.5). Both add to velocity instead of
			// replacing it.
			if (MoveState == PlayerMoveState.InAir)
			{
				_knockbackWasInAir = true;
				multiplier = 0.25f;
				_repelPosition.y += 1;
			}
			else if (swipeResultReaction == SwipeResultReaction.PushBackLight)
			{
				multiplier = 0.5f;
			}

			_repelPosition.y -= 3;
			

			if (multiplier < 1)
			{
				_currentKnockbackPushDistance *= multiplier;
				_currentKnockbackPushDuration *= multiplier;
				_knockbackPushSpeed *= multiplier;
				_knockbackReturnControlTime = true;
			}

			_knockbackEndTime = Time.time + _currentKnockbackPushDuration;
			_currentKnockbackPushSpeed = _knockbackPushSpeed;
		}

		/// <summary>
		/// IsDead reports true while this runs, so movement and contacts pause. Outside hubs a
		/// 1-point pit damage event is sent first.
		/// </summary>
		public IEnumerator FallRespawnSequence(Vector3 spawnHere)
		{
			_isDoingFallRespawnSequence = true;
			CurrentDeathType = DeathType.Fall;

			// If we are already in the hub, don't publish a damage event for death fall because we will double
			// position from the CheckpointManager load system, and the level is reloaded anyways
			if (GameConfiguration.IsInHub == false)
			{
				Events.SendEvent(new DamageInteractionEvent(this, DamageType.BottomlessPit, 1, DeathType.Damage));
			}

			yield return GlobalFadeController.RequestFadeOut(this);

			// The warp happens behind the fade. It sets the warp flag, resets the camera and
			// clears the flags before the reveal.
			Warp(spawnHere, true, false);
			ResetForward();

			_isDoingFallRespawnSequence = false;
			CurrentDeathType = DeathType.Damage;
			
			VisualController.SetAnimTrigger(Animator.StringToHash("Respawn"));
			GlobalFadeController.DesiredFadeType ft = GlobalFadeController.DesiredFadeType.Normal;
			if (GameHook.Instance != null && GameHook.Instance.DeathScreen != null)
			{
				ft = GlobalFadeController.DesiredFadeType.Death;
			}

			SharedTrigger.Send(this, GameConfiguration.Instance.ActiveLevelSettings.TriggerToSendOnDeathFall, this.gameObject);
			
			yield return GlobalFadeController.ReleaseFadeOut(this, ft);
			yield return new WaitForSeconds(1);
		}

		private void SetInitiateDeathFallSequence()
		{
			_forceInitiateDeathFallSequence = true;
		}

		private readonly List<Renderer> _fadedRenderers = new List<Renderer>();
		private Coroutine _activeFadeRoutine;

		private void FadeAndDisable(bool fadeOut)
		{
			if (fadeOut)
			{
				if (_fadedRenderers.Count > 0)
				{
					if (_activeFadeRoutine != null)
					{
						StopCoroutine(_activeFadeRoutine);
					}

					_fadedRenderers.Clear();
				}

				_activeFadeRoutine = StaticCoroutine.Do(FadeOutAndDisable());
			}
			else
			{
				if (_fadedRenderers.Count > 0 && _activeFadeRoutine != null)
				{
					StopCoroutine(_activeFadeRoutine);
				}

				_activeFadeRoutine = StaticCoroutine.Do(ReleaseFadeOutAndEnable());
			}
		}

		private IEnumerator FadeOutAndDisable()
		{
			GetComponentsInChildren(false, _fadedRenderers);
			_fadedRenderers.RemoveAll(r => r == null || !r.enabled);
			yield return MaterialFadeUtility.RequestFadeOut(MaterialInstanceController.FadeType.WholeObject, this, _fadedRenderers, 0, false);
			gameObject.SetActive(false);
			_activeFadeRoutine = null;
		}

		private IEnumerator ReleaseFadeOutAndEnable()
		{
			gameObject.SetActive(true);
			if (_fadedRenderers.Count > 0)
			{
				yield return MaterialFadeUtility.ReleaseFadeOut(MaterialInstanceController.FadeType.WholeObject, this, _fadedRenderers, false);
			}

			_fadedRenderers.Clear();
			_activeFadeRoutine = null;
		}

		/// <summary>
		/// Shared scratch buffer for TryEnterClimbingPoleBelow. Overlaps beyond 50 are dropped.
		/// </summary>
		private static Collider[] _overlapColliders = new Collider[50];

		/// <summary>
		/// Static, so every controller shares one gravity modifier. It stays 1 until
		/// ClearGravityModifier first applies the default.
		/// </summary>
		private static float _gravityModifier = 1;

		[Header("Death Config")]
		[SerializeField]
		private float _deathJumpHeight = 2;

		/// <summary>
		/// Grace window after a jump during which CheckGrounded does not ground the player.
		/// </summary>
		public float MinTimeAfterJumpBeforeBeingGrounded = 0.025f;
		
		public float BonkYOffset = 1f;
		public float MaxBonkYNormal = -0.2f;
		
		public bool CrouchEnabled = true;
		public bool JumpEnabled = true;
		/// <summary>
		/// Seconds after losing ground during which CanJump can still pass for a player not yet
		/// InAir.
		/// </summary>
		public float JumpGracePeriod = 0.1f;
		public float NormalJumpHeight = 3.5f;
		public float HeavyJumpHeight = 1.75f;
		public float SmallNormalJumpHeight = 2f;
		public float WallJumpXZSpeed = 6;

		public float MinWallHeight = 1.75f;

		public float DoubleJumpHeight = 1;

		public float DoubleJumpPeakDistanceThreshold = 0.5f;

		public float SpinJumpHeight = 0.75f;
		public float SpinJumpDiminishingReturnPercent = 0.75f;

		private float SpinJumpStopVelocityPercent = 0.75f;

		public float MinHeightToDoubleJump = 2;

		public float CreatureBounceHeight = 2;
		public float PlatformBounceHeight = 7;

		public float DamageJumpHeight = 1;

		public float MaximumJumpSpeedWhileStomping = 20;

		public float MinYSpeedForFalling = -4;


		public float DurationBeforeBeginningResetAfterDeath = 2;

		/// <summary>
		/// Seconds without a trace contact before CheckGrounded drops Grounded or OnSlope to InAir.
		/// </summary>
		public float GroundGraceDuration = 0.1f;

		public float DurationAfterStompBeforeAllowingButtons = 0.075f;

		public float WasInStateThreshold = 0.1f;
		
		public float WallSlideGravityResistanceRatio = 0.5f;
		public float MinWallSlideSpeed = -4;
		
		public float MinimumFallSpeed = -8;
		
		[SerializeField]
		private float _defaultGravityModifier = 1.45f;

		public float PushPower = 10f;

		public bool IsImmuneDuringBurrow = true;
		
		[Tooltip("when colliding with an object, if the collision normal's Y component is less than this amount, we will bump off of it")]
		public float BurrowBumpNormalYThreshold = 0.5f;

		[HideInInspector]
		public float LastBurrowBump = -1;
		[SerializeField]
		private float _burrowBumpDuration = 0.15f;

		public float HappyDuration = 2;

		/// <summary>
		/// Override if the player allows camera shake globally (some motors try to allow camera shake on damage, etc. and this overrides that behavior)
		/// </summary>
		[Tooltip("Override if the player allows camera shake globally (some motors try to allow camera shake on damage, etc. and this overrides that behavior)")]
		public bool AllowCameraShake = false;
		
		public float SlipAcceleration = 10;
		public float MaximumSlipSpeed = 10;

		public float WalkSpeed = 7.5f;

		/// <summary>
		/// Weak-bounce time and button window. Jump and DoubleJump switch to a platform bounce
		/// within 0.25 s of _lastTimeWeakBounce.
		/// </summary>
		private float _lastTimeWeakBounce = -10;
		private float _platformJumpButtonDelay = 0.25f;
		private float _burrowDiveBounceCooldown = 1f;
		private float _lastBurrowDiveBounceTime;

		private string _burrowDiveBumpEffect = "Player/AirSmashNoRing";

		public float AirTailSwipeSpeed = 5;
		public float HeavyPickupWalkSpeed = 3.75f;

		private float _defaultSpinJumpHeight = 0.75f;

		[HideInInspector]
		public List<ClimbingPole> NearbyPoles = new List<ClimbingPole>();
		public float ClimbHorizontalJumpSpeed = 12;
		public float AirJumpSpeed = 1000;

		[SerializeField]
		private float _postBumpDiveDisableDuration = 0.5f;

		[HideInInspector]
		public bool CanTakeDamageWhilePositionLocked;
		public bool ScanForPerchPoints;

		/// <summary>
		/// Ordered list of override behaviours; later entries take priority in
		/// TopControllerOverride.
		/// </summary>
		private List<Behaviour> _controlOverrides = new List<Behaviour>();

		/// <summary>
		/// Minimum gap between burrow collision events sent from HandleContact.
		/// </summary>
		private float _collisionTimer = 0.1f;
		private float _lastTimeCollision;
		private GameObject _lastGameObjectHit;
		private GameObject _boneRootCollider;

		[HideInInspector]
		public Vector3 DiveInitialForward;


		[SerializeField]
		private string _deathSequenceBeginAudioTrigger;

		[SerializeField]
		private string _deathSequenceCircleHalfClosedAudioTrigger;

		[SerializeField]
		private string _deathSequenceCircleFullClosedAudioTrigger;

		
		[Header("Everything Else")]
		public CharacterController Collider;
		public CapsuleCollider BodyCollider;

		public GameObject PositionLockedPlayerCollider;

		public bool SprintEnabled;
		public bool DoubleJumpEnabled;
		public bool TailSwipeEnabled;
		public bool FlyingHackEnabled;
		public bool ForceForwardMotion;

		public bool HasFinishedSpawning;

		private PlayerJumpType _jumpType;
		public PlayerJumpType PreviousJumpType;

		public AimReticleState ReticleState;
		public PlayerCompanionManager CompanionManager;
		public PlayerMotor ActiveMotor;
		public bool OnWall;
		public Transform ClimbAnchor;

		public Vector3 JumpOrigin;

		public float PostBumpDiveDisableDuration = 0.5f;
		
		// Dive bomb cooldown, this is how much time before you can't dive again
		public float BurrowDiveCooldown = 0.25f;
		
		[HideInInspector]
		public float BurrowDiveEndTime;
		[HideInInspector]
		public bool ResetDiveCooldown = false;

		public const string BurrowDivePitchAnimFloat = "Pitch";

		public bool CanGlide;

		public bool SlidePrimed = true;

		[HideInInspector]
		public GameObject AirStunTarget;
		
		/// <summary>
		/// A public field rather than a property, so code can set Velocity.y in place. MovePlayer
		/// and the motors share it as the world-space velocity.
		/// </summary>
		[HideInInspector]
		public Vector3 Velocity;
		
		/// <summary>
		/// Rigidbody kept at the player's position each FixedUpdate. It is also the reference point
		/// for tunnelling checks.
		/// </summary>
		public Rigidbody Pusher;

		public float DefaultJumpHeight;

		public bool IsHeadLooking;

		public Vector3 BurrowExitJumpInitialVelocity;

		private bool _forceInitiateDeathFallSequence;

		private bool _isBurrowDiving;
		private bool _isDoingFallRespawnSequence;
		private Vector3 _inputLockInitialPosition;

		private bool _canSquishEnemies;

		PlayerControllerState _controllerState;
		PlayerControllerState _lastControllerState;
        int _controllerStateEnterFrame;
		PlayerMoveState _moveState;
		PlayerMoveState _lastMoveState;
		/// <summary>
		/// One motor per controller state, filled by AddMotor. ResetActiveMotor and
		/// SetDesiredControllerState read it.
		/// </summary>
		Dictionary<PlayerControllerState, PlayerMotor> _motorMap = new Dictionary<PlayerControllerState, PlayerMotor>();
		PlayerVisualController _visualController;
		float _lastGroundTraceContact;
		PlayerActionState _actionState;
		ValueStats<float> _yVelocity;
		ValueStats<float> _velocityMagnitude;
		ValueStats<float> _groundVelocityMagnitude;
		float _initialColliderHeight;
		float _initialBodyColliderHeight;
		Vector3 _lastJumpVelocity;

		float _actionEndTime;
		float _actionStateEnterTime;
		float _controllerStateEnterTime;
		float _moveStateEnterTime;
		bool _falling;
		Vector3 _lastSlopeNormal;
		PlayerStepEffects _stepEffects;
		bool _wasStoppedFromFalling;
		float _wasStoppedFromFallingTime;
		float _lastStuckY;
		AutomagicalSmoothPhysics _smoothPhysics;
		bool _wasSlipping;
		Vector3 _slipVelocity;
		int _stepLayerMask;

		/// <summary>
		/// Owner-keyed locks created in Awake. Their callbacks drive LockPosition, UnlockPosition
		/// and input enabling.
		/// </summary>
		ExistenceLock _positionLockManager;
		ExistenceLock _inputLockManager;

		Carryable _activeCarryable;
		Carryable _lastActiveCarryable;

		bool _applyingCarryableModifiers;

		/// <summary>
		/// Strong-bounce force reused when Jump or DoubleJump falls inside the platform-bounce
		/// window.
		/// </summary>
		Vector3 _prevBounceStrongForce;

		bool _hasReceivedAirTailswipeAntigravity = false;

		bool _nextBounceIsStrong = false;

		private bool isColliderDrifting = false;

		PlayerBurrowMotor _burrowMotor;

		private int _cancelJumpLayerMask;
	}
}
