/*
 * Moves the player along a climbing pole while this motor is active, keeping the controller's
 * climb anchor on the pole and turning stick input into movement in the pole's facing frame.
 * OnMotorEnabled records how far the anchor starts off the pole and starts the climbing animation.
 * Each ApplyMotor frame tries a switch to a closer nearby pole, steps the stored pole-local
 * position, snaps it back onto the pole, eases the start offset to zero and, on jump input,
 * launches one of several jumps. EvaluateInput reads the ledge flag that ApplyMotor sets and
 * probes with rays to dismount. _timeSpentClimbing is reset on enable and disable, and it holds
 * off pole transfers and dismounts until the cooldown has passed.
 */
using Cinemachine;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Utility;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Motors.Player
{
	public class PlayerPoleClimbingMotor : PlayerMotor
	{
		/// <summary>
		/// Height above the pole's start anchor, in world units, below which pushing down lets go
		/// of the pole without any ground check.
		/// </summary>
		private const float ThresholdForBottomOfClimbingPole = 1f;

		[SerializeField]
		private float _climbSpeed = 7f;

		[SerializeField]
		private float _climbOffsetLerpSpeed = 10f;

		[SerializeField]
		private float _climbJumpHeight = 3.5f;

		[SerializeField]
		private float _horizontalClimbJumpHeight = 1f;

		[SerializeField]
		[Tooltip("When jumping from poles (not points), locks players XZ movement to right vector at time of jump")]
		private float _horizontalLockXzTime = 0.5f;

		/// <summary>
		/// Seconds after a grab during which EvaluateInput and TryTransferPole do nothing, so a
		/// fresh grab is not undone at once.
		/// </summary>
		private float _climbStateChangeCooldown = 0.35f;

		/// <summary>
		/// World-space gap between the climb anchor and the pole at grab time; ApplyMotor shrinks
		/// it to zero, so the player slides onto the pole instead of snapping.
		/// </summary>
		private Vector3 _climbOffset;

		/// <summary>
		/// Anchor position in the active pole's local space, so the player follows a moving pole;
		/// ApplyMotor writes it at the end of each frame and TryTransferPole reads it.
		/// </summary>
		private Vector3 _localPolePosition;

		/// <summary>
		/// Set by ApplyMotor when the next step would pass the end of a non-point, non-horizontal
		/// pole; EvaluateInput then probes ahead for a ledge.
		/// </summary>
		private bool _doLedgeTest;

		private bool _checkForSecondaryPole;

		/// <summary>
		/// Previous pole-local position, used to measure the distance actually moved for animation
		/// speed; zero means not yet sampled.
		/// </summary>
		private Vector3 _oldPositionLocal;

		private float _timeSpentClimbing;

		public override void OnMotorEnabled()
		{
			base.OnMotorEnabled();
			// Zero marks the sample as empty, so the first ApplyMotor frame seeds it instead of
			// measuring a jump from the origin.
			_oldPositionLocal = Vector3.zero;
			ClimbingPole activePole = base.Controller.ActivePole;
			if (activePole != null && activePole.CheckIsValid() && base.Controller.ClimbAnchor != null)
			{
				// Anchor minus nearest pole point, e.g. anchor (0.3, 2, 0) and nearest point (0,
				// 2, 0) give an offset of (0.3, 0, 0).
				_climbOffset = base.Controller.ClimbAnchor.position - activePole.GetNearestPoint(base.Controller.ClimbAnchor.position);
			}
			else
			{
				_climbOffset = Vector3.zero;
			}
			base.Controller.VisualController.SetAnimTrigger(base.Controller.VisualController.WallClimbAnimTrigger);
			base.Controller.VisualController.SetAnimBool(base.Controller.VisualController.IsOnWallClimbingAnimBool, true);
			_timeSpentClimbing = 0f;
			// ApplyMotor reruns this method whenever JumpType is not None, so it has to be cleared
			// here.
			base.Controller.JumpType = PlayerJumpType.None;
		}

		public override void OnMotorDisabled()
		{
			base.OnMotorDisabled();
			base.Controller.ExitClimbingPole();
			base.Controller.VisualController.SetClimbVector(0f, 0f);
			base.Controller.VisualController.SetAnimTriggerReset();
			base.Controller.VisualController.SetAnimBool(base.Controller.VisualController.IsOnWallClimbingAnimBool, false);
			_timeSpentClimbing = 0f;
		}

		public override void EvaluateInput()
		{
			if (!(_timeSpentClimbing < _climbStateChangeCooldown))
			{
				if (_doLedgeTest && base.Controller.ActivePole != null && base.Controller.ActivePole.AutoDismountEnabled)
				{
					// Starts one unit ahead and 1.5 up and casts 1 unit down, so it hits only
					// between 0.5 and 1.5 above the player; a hit on anything but the pole means a
					// ledge to climb onto.
					Ray ray = new Ray(base.Controller.Position + base.Controller.transform.forward + Vector3.up * 1.5f, Vector3.down);
					RaycastHit hitInfo;
					// Leaves out the Player layer so the ray cannot hit the player's own
					// colliders.
					LayerMask mask = ~(1 << LayerMask.NameToLayer("Player"));
					if (UnityEngine.Physics.Raycast(ray, out hitInfo, 1f, mask, QueryTriggerInteraction.Ignore) && hitInfo.collider.gameObject != base.Controller.ActivePole.gameObject)
					{
						base.Controller.ExitClimbingPole();
						base.Controller.ForceJumpWithVelocity(base.transform.forward * 3f + base.transform.up * PlayerController.CalculateJumpSpeed(base.Controller.DoubleJumpHeight * 1.5f), PlayerJumpType.ForcedJump);
					}
				}
				if (base.Controller.Input.RawInput.y < 0f && base.Controller.ActivePole != null && base.Controller.ActivePole.AutoDismountEnabled)
				{
					// E.g. start anchor at y = 0 and player at y = 0.8 is under 0 + 1, so the
					// player lets go right away.
					if (base.Controller.ActivePole.AutoDismountEnabledWithoutGrounding && base.Controller.ActivePole.StartAnchor != null && base.Controller.Position.y < base.Controller.ActivePole.StartAnchor.position.y + ThresholdForBottomOfClimbingPole)
					{
						base.Controller.ExitClimbingPole();
						return;
					}
					// Casts from half a unit above the player down 1 unit, finding ground up to
					// half a unit below.
					Ray groundRay = new Ray(base.Controller.Position + Vector3.up * 0.5f, Vector3.down);
					RaycastHit groundHit;
					LayerMask groundMask = ~(1 << LayerMask.NameToLayer("Player"));
					if (UnityEngine.Physics.Raycast(groundRay, out groundHit, 1f, groundMask, QueryTriggerInteraction.Ignore) && groundHit.collider.gameObject != base.Controller.ActivePole.gameObject)
					{
						base.Controller.ExitClimbingPole();
					}
				}
			}
		}

		/// <summary>
		/// Switches to another nearby pole when a probe point two steps ahead in the input
		/// direction is closer to it than to the current pole.
		/// </summary>
		private void TryTransferPole()
		{
			// A list whose only entry is the active pole has nothing to switch to.
			if (!(_timeSpentClimbing < _climbStateChangeCooldown) && base.Controller.NearbyPoles.Count > 0 && (base.Controller.NearbyPoles.Count != 1 || !(base.Controller.NearbyPoles[0] == base.Controller.ActivePole)))
			{
				ClimbingPole activePole = base.Controller.ActivePole;
				Vector2 rawInput = base.Controller.Input.RawInput;
				Vector3 climbDirection = rawInput;
				// Rotates raw input into the pole's frame, so x runs along the start anchor's
				// right and y along its up.
				climbDirection = Quaternion.LookRotation(activePole.StartAnchor.forward) * climbDirection;
				float step = _climbSpeed * Time.deltaTime;
				Vector3 polePosition = activePole.transform.TransformPoint(_localPolePosition);
				Vector3 position = polePosition + climbDirection * step;
				// Probing twice the step ahead makes the switch happen just before the player
				// reaches the gap between poles.
				Vector3 probePoint = polePosition + climbDirection * step * 2f;
				UnityEngine.Debug.DrawLine(base.transform.position, probePoint, Color.blue);
				Vector3 nearestPoint = activePole.GetNearestPoint(probePoint);
				float nearestDistanceSqr = Vector3.SqrMagnitude(nearestPoint - probePoint);
				ClimbingPole nearestPole = activePole;
				foreach (ClimbingPole nearbyPole in base.Controller.NearbyPoles)
				{
					Vector3 poleNearestPoint = nearbyPole.GetNearestPoint(probePoint);
					float poleDistanceSqr = Vector3.SqrMagnitude(poleNearestPoint - probePoint);
					if (poleDistanceSqr < nearestDistanceSqr)
					{
						nearestDistanceSqr = poleDistanceSqr;
						nearestPole = nearbyPole;
					}
				}
				if (nearestPole != activePole)
				{
					// Entry uses the one-step position, not the probe, so the player lands where
					// it would have moved this frame.
					Vector3 entryPoint = nearestPole.GetNearestPoint(position);
					base.Controller.EnterClimbingPole(nearestPole);
					base.Controller.MovePosition(entryPoint, false);
				}
			}
		}

		/// <summary>
		/// Returns false on every path.
		/// </summary>
		public override bool ApplyMotor()
		{
			// Reinitialises when the controller has left the climbing state or a jump is set.
			if (Controller.ControllerState != PlayerControllerState.Climbing || Controller.JumpType != PlayerJumpType.None)
			{
				OnMotorEnabled();
			}
			// Runs before ActivePole is read, so the rest of the frame already uses any new pole.
			TryTransferPole();
			_timeSpentClimbing += Time.deltaTime;
			ClimbingPole activePole = base.Controller.ActivePole;
			// An empty NearbyPoles list means the player is out of range of any pole.
			if (activePole == null || !activePole.CheckIsValid() || base.Controller.ClimbAnchor == null || base.Controller.NearbyPoles.Count <= 0)
			{
				Controller.ExitClimbingPole();
				return false;
			}
			if (!base.Controller.HasLandedOnPole)
			{
				base.Controller.MarkAsLandedOnPole();
				// First frame on this pole: the stored local position comes from the transform,
				// not the anchor.
				_localPolePosition = activePole.transform.InverseTransformPoint(base.transform.position);
			}
			Vector2 rawInput = base.Controller.Input.RawInput;
			Vector3 climbDirection = rawInput;
			climbDirection = Quaternion.LookRotation(activePole.StartAnchor.forward) * climbDirection;
			float step = _climbSpeed * Time.deltaTime;
			Vector3 polePosition = activePole.transform.TransformPoint(_localPolePosition);
			Vector3 position = polePosition + climbDirection * step;
			// Computed on the unclamped step, before GetNearestPoint pulls it back onto the pole.
			_doLedgeTest = !activePole.IsPoint() && MathUtility.IsNotZero(activePole.StartAnchor.up.y) && activePole.IsProjectedPointOutsidePole(position);
			position = activePole.GetNearestPoint(position);
			Controller.OverrideLastGroundContactPosition(Controller.Position);
			if (_oldPositionLocal == Vector3.zero)
			{
				_oldPositionLocal = activePole.transform.InverseTransformPoint(position);
			}
			Vector3 localPosition = activePole.transform.InverseTransformPoint(position);
			float distanceMoved = (localPosition - _oldPositionLocal).magnitude;
			// Real movement over the intended step: a full step gives 1, and when clamped at a
			// pole end it drops toward 0, slowing the climb animation.
			AnimSpeedOverride = distanceMoved / step;
			_oldPositionLocal = localPosition;
			Controller.VisualController.SetClimbVector(rawInput.x, rawInput.y);
			Controller.Velocity = Vector3.zero;
			Controller.VisualController.SetLookForward(activePole.StartAnchor.forward);
			Controller.SetTargetVelocity(Vector3.zero);
			Controller.SetXZVelocity(Vector3.zero);
			// Position so far is for the anchor; adding transform minus anchor turns it into the
			// transform's target.
			position += base.transform.position - Controller.ClimbAnchor.position;
			if (_climbOffset.sqrMagnitude > 0f)
			{
				// At 10 units per second an offset of length 0.3 is gone in 0.03 s.
				_climbOffset = Vector3.MoveTowards(_climbOffset, Vector3.zero, _climbOffsetLerpSpeed * Time.deltaTime);
			}
			Controller.MovePosition(position + _climbOffset, true);
			// Read back after the move, so the next frame starts from where MovePosition left the
			// anchor.
			_localPolePosition = activePole.transform.InverseTransformPoint(Controller.ClimbAnchor.position);
			if (Controller.Input.JumpDown)
			{
				Controller.ExitClimbingPole();
				if (!activePole.IsPoint())
				{
					// Pole jumps lock XZ movement to the player's right for _horizontalLockXzTime;
					// point jumps are not locked.
					Controller.ApplyXzLock(Controller.transform.right, _horizontalLockXzTime);
				}
				// A pole's own jump velocity takes priority; its vertical part is replaced by the
				// climb jump speed.
				if (activePole.GetJumpVelocity(out var jumpVelocity))
				{
					jumpVelocity.y = 0f;
					Controller.ForceJumpWithVelocity(jumpVelocity + Vector3.up * PlayerController.CalculateJumpSpeed(_climbJumpHeight), PlayerJumpType.ClimbUp);
				}
				else if (climbDirection.y < -0.5f)
				{
					Controller.ReleaseXzLock();
					// Input mostly downward releases the lock and hops backward at half the double
					// jump height.
					Controller.ForceJumpWithVelocity(-base.transform.forward * 1.5f + base.transform.up * PlayerController.CalculateJumpSpeed(base.Controller.DoubleJumpHeight * 0.5f), PlayerJumpType.Double);
				}
				else if (climbDirection.y < 0.25f && Mathf.Abs(climbDirection.x) + Mathf.Abs(climbDirection.z) > 0.25f)
				{
					// E.g. input (1, 0) on an upright pole gives a sideways jump at
					// ClimbHorizontalJumpSpeed with a small lift.
					Vector3 sideJumpVelocity = climbDirection * base.Controller.ClimbHorizontalJumpSpeed;
					sideJumpVelocity.y = PlayerController.CalculateJumpSpeed(_horizontalClimbJumpHeight);
					Controller.ForceJumpWithVelocity(sideJumpVelocity, PlayerJumpType.ClimbHorizontal);
				}
				else
				{
					Vector3 horizontalJumpVelocity = climbDirection;
					horizontalJumpVelocity.y = 0f;
					// Keeps the horizontal part only when its length is over 0.5, then scales it
					// to walk speed.
					if (horizontalJumpVelocity.sqrMagnitude > 0.25f)
					{
						horizontalJumpVelocity.Normalize();
						horizontalJumpVelocity *= Controller.WalkSpeed;
					}
					else
					{
						horizontalJumpVelocity = Vector3.zero;
					}
					Controller.ForceJumpWithVelocity(Vector3.up * PlayerController.CalculateJumpSpeed(_climbJumpHeight) + horizontalJumpVelocity, PlayerJumpType.ClimbUp);
				}
			}
			return false;
		}

		public override bool UseAnimSpeedOverride()
		{
			return true;
		}

		public override bool UseGravityOverride()
		{
			return true;
		}
	}
}
