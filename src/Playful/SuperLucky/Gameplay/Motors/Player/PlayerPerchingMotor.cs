/*
 * Moves the player while perched, either pulled toward a single anchor transform or walking along
 * a spline. Perch requests arrive as events in OnPerchRequest, which may reject them or set
 * PerchAnchor or PerchSpline and force the Perching state. Each frame Update clears and re-finds
 * the best target in the stick direction, drives the targeting swoosh and records landing and the
 * previous anchor. EvaluateInput reads those fields to choose a ballistic jump to the target, a
 * normal jump or a double jump. ApplyMotor then steers toward the anchor or along the spline, or
 * drops back to Default when neither is set.
 */
using Playful.SuperLucky.Effects;
using Playful.Unity;
using Playful.Unity.Extensions;
using Playful.SuperLucky.Gameplay.Platforms;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Motors.Player
{
	public class PlayerPerchingMotor : PlayerMotor
	{
		/// <summary>
		/// Minimum cosine between the horizontal input and the horizontal direction to a candidate
		/// when not scanning, so only candidates within about 41 degrees of the stick qualify.
		/// </summary>
		private const float targetThreshold = 0.75f;
		
		/// <summary>
		/// While scanning, any candidate in front of the player qualifies, since
		/// FindBestPerchTarget already rejects a zero or negative dot.
		/// </summary>
		private const float targetThresholdScan = 0.0f;


		#region Instance Data

		[SerializeField]
		[Tooltip("Perch target locking swoosh")]
		private SwooshMultipleOverTime _targetingSwoosh; 
		[Tooltip("How high above the target anchor to begin tracing")]
		public float PerchRaycastHeight = 0.5f; 
		[Tooltip("How far below the target anchor to trace for the perch point.")]
		public float PerchRaycastDistance = 1.0f;
		[Tooltip("The current anchor we're perching on. This should always be assigned in code.")]
		public Transform PerchAnchor; 
		[Tooltip("The previous anchor we were perching on. This should always be assigned in code.")]
		public Transform PreviousPerchAnchor;  
		[Tooltip("Active perch spline. This should always be assigned in code.")]
		public Spline PerchSpline; 
		[Tooltip("Previous perch spline. This should always be assigned in code.")]
		public Spline PreviousPerchSpline; 
		[Tooltip("How fast of a horizontal jump we can make from any perch point. Regardless of the value, it will be clamped by the player's walk speed once we're in the air.")]
		public float JumpHorizontalSpeed = 8.0f;
		[Tooltip("How fast to move us toward our perch point.")]
		public float PerchVelocity = 4.0f;
		[Tooltip("How far away from the perch point to consider ourselves \"close enough\"")]
		public float PerchClosingDistance = 0.1f;
		[Tooltip("When jumping from a perch point, this is how far away we need to be horizontally to not get shooped back.")]
		public float LeavePerchPositionDistance = 1f;
		[Tooltip("How far away from a perch position to no longer consider it our previous point.")]
		public float ForgetPreviousPerchPositionDistance = 2.5f;
		[Tooltip("Maximum distance above our target to be shooped back.")]
		public float MaximumAboveYForShoopOnPreviousAnchor = 1f;

		[Tooltip("How fast we can move per second on spline perches.")]
		public float PerchWalkSpeed = 6f;
		[Tooltip("How close to the direction of a spline we need to be to move along it. 1 = 0 degrees, 0 = 90 degrees.")]
		public float ForwardInputDotThreshold = 0.4f;
		[Tooltip("How far away from our initial input (1 = 0 degrees, 0 = 90 degrees) to reconsider the walking direction on a spline.")]
		public float InputResetDot = 0.3f;
		[Tooltip("How far away from our current motion (1 = 0 degrees, 0 = 90 degrees) to begin ramping the speed down to 0.")]
		public float InputRampDot = 0.3f;
		[Tooltip("How long before the input begins ramping down to 0 after moving further than Input.")]
		public float InputBreakBeginDuration = 0.25f;
		[Tooltip("How long before the input ramps down to 0 after InputBreakBeginDuration.")]
		public float InputBreakStopDuration = 0.25f;

		[Tooltip("Time for jumps between perch points (controls arc)")]
		[SerializeField]
		private float _timeBetweenPerchJumps = 1.0f;
		/// <summary>
		/// Becomes true once the controller is out of the air while it holds an anchor or a spline;
		/// it gates jumping from the perch and the targeting swoosh.
		/// </summary>
		private bool _hasLanded;
		/// <summary>
		/// Point on PerchSpline the player is pulled toward, advanced each step by ApplySplinePerch
		/// along with _lastTargetRatio.
		/// </summary>
		private Vector3 _lastTargetPoint;
		private float _lastTargetRatio;
		/// <summary>
		/// Direction of travel along the spline parameter: 0 means not walking, otherwise the
		/// Mathf.Sign of the parameter change.
		/// </summary>
		private float _lockedInputSign;
		/// <summary>
		/// Input captured when the direction was locked, later compared with live input to detect
		/// the stick turning away.
		/// </summary>
		private Vector3 _lockedInput;
		/// <summary>
		/// Seconds the spline motion has disagreed with the input; it drives the speed ramp-down in
		/// ApplySplinePerch.
		/// </summary>
		private float _inputAwayDuration;
		/// <summary>
		/// Set after a full brake; walking stays off until the input moves far enough from
		/// _lockedInput.
		/// </summary>
		private bool _inputBroken;

		private float _perchRotationLerpSpeed;

		/// <summary>
		/// Target chosen this frame by FindBestPerchTarget; Update clears it first, so it is null
		/// whenever no candidate qualified.
		/// </summary>
		private Transform _perchTargetAnchor; 
		/// <summary>
		/// True when the target came from a PlayerPerchPointEntry rather than a PlayerPerchPoint.
		/// </summary>
		private bool _perchTargetAnchorIsEntry;
		
		private bool _perchPreventJump = false;
		/// <summary>
		/// Time after which ApplyPerch starts pulling; a perch jump pushes it past the jump
		/// duration so the ballistic arc is not overridden mid-flight.
		/// </summary>
		private float _timePerchPullEnabled;
		#endregion

		#region Functions
		/// <summary>
		/// Converts the closest spline parameter to a distance by multiplying by length, then tests
		/// it against both ends. Example: length 10 and ratio 0.05 give 0.5, inside a threshold of
		/// 1, so the result is true.
		/// </summary>
		private bool IsWithinThreshold(Spline spline, float threshold)
		{
			var ratio = spline.GetClosestPointParam(transform.position);
			var length = spline.Length;
			
			var dist = ratio * length;
			if (dist < threshold || dist  > (length - threshold))
			{	
				return true;
			}

			return false;
		}
		
		public override void OnMotorEnabled()
		{
			base.OnMotorEnabled();

			DamageFeedback = DefaultDamageFeedback;
		}
		
		/// <summary>
		/// Picks whichever spline end is nearer the player and returns a unit direction pointing
		/// inward from it. The sample sits 0.1 units along, so length 5 samples parameter 0.02 or
		/// 0.98.
		/// </summary>
		private void GetNearestEnd(Spline spline, out Vector3 point, out Vector3 enterDirection)
		{
			var startPos = spline.GetPositionOnSpline(0.0f);
			var endPos = spline.GetPositionOnSpline(1.0f);
			var length = spline.Length;
			
			if ((transform.position - startPos).sqrMagnitude < (transform.position - endPos).sqrMagnitude)
			{
				point = startPos;
				
				Vector3 nextPos = spline.GetPositionOnSpline(0.1f/length);
				enterDirection = (nextPos - point).normalized;
			}
			else
			{
				point = endPos;
				
				Vector3 previousPos = spline.GetPositionOnSpline(1.0f - 0.1f/length);
				enterDirection = (previousPos - point).normalized;
			}
		}
		
		/// <summary>
		/// Rejects the request while the player carries an object, while it is already on a spline
		/// or anchor, or when the request has no anchor.
		/// </summary>
		private void OnPerchRequest(PlayerPerchPoint.Request r)
		{
			if (PlayerController.Instance.PickedUpObject != null)
			{
				return;
			}
			
			if (PerchSpline != null)
			{
				return;
			}
			
			if (PerchAnchor != null)
			{
				return;	
			}
			
			// if we don't have an anchor (null) then bail out
			if (r.TargetAnchor == null)
			{
				return;	
			}

			if (r.TargetSpline != null)
			{
				// A spline target is refused when the player is within 1 unit of either end.
				if (IsWithinThreshold(r.TargetSpline, 1.0f))
				{
					return;
				}
			}
			else
			{
				// Returning to the anchor just left, unless forced, needs the player not rising
				// and no more than MaximumAboveYForShoopOnPreviousAnchor above the anchor.
				if (!r.ForceAnchor && r.TargetAnchor == PreviousPerchAnchor)
				{
					var toTarget = r.TargetAnchor.position - transform.position;
					if (Controller.Velocity.y > 0.0f || toTarget.y < -MaximumAboveYForShoopOnPreviousAnchor)
					{
						// We're jumping well above the previous perch position - its not time to go back yet.
						return;
					}
					
					// Facing is judged by the stick when it is held, otherwise by the transform's
					// forward.
					var forward = Controller.Input.WorldSpaceInput.ExceedsNominalMagnitude() ? Controller.Input.WorldSpaceInput : transform.forward;
					
					// Only beyond LeavePerchPositionDistance must the player face the anchor
					// horizontally; closer than that it is pulled back whatever its facing.
					if (toTarget.sqrMagnitude > LeavePerchPositionDistance * LeavePerchPositionDistance)
					{	
						toTarget.y = 0.0f;
						if (Vector3.Dot(toTarget, forward) < 0.0f)
						{
							// We aren't facing the previous perch position.
							return;
						}
					}
				}
			}
			
			// From here the request is accepted; spline and anchor are kept exclusive, and landing
			// and walk state are reset so Update detects the new landing.
			r.Accept();
			
			PerchSpline = r.TargetSpline;
			PreviousPerchSpline = null;
			
			if (PerchSpline != null)
			{
				// Starts the spline walk at the point closest to the player.
				_lastTargetRatio = PerchSpline.GetClosestPointParam(transform.position);
				_lastTargetPoint = PerchSpline.GetPositionOnSpline(_lastTargetRatio);
			}
			
			if (PerchSpline == null)
			{
				PerchAnchor = r.TargetAnchor;
			}
			else
			{
				PerchAnchor = null;
			}
			
			PreviousPerchAnchor = null;
			_hasLanded = false;
			_lockedInputSign = 0.0f;
			_inputBroken = false;
			Controller.ForceStateAndJumpType(PlayerControllerState.Perching, PlayerJumpType.None);
		}
		
		// Start is called before the first frame update
		public override void Start()
		{
			base.Start();
			
			Events.RegisterEventHandler<PlayerPerchPoint.Request>(OnPerchRequest);
		}
		
		/// <summary>
		/// Target scanning runs when this motor is active, or when scanning is on and the player is
		/// grounded.
		/// </summary>
		private void Update()
		{
			_perchTargetAnchor = null;
			
			if (Controller.ActiveMotor == this ||
				(Controller.ScanForPerchPoints && Controller.MoveState == PlayerMoveState.Grounded))
			{
				FindBestPerchTarget();
			}
			
			// The swoosh shows only once landed with a target; StartSpawn runs only when it
			// switches from disabled to enabled.
			if (_targetingSwoosh != null)
			{
				if (_perchTargetAnchor != null && _hasLanded)
				{
					_targetingSwoosh.SetSingleDestinationTransform(_perchTargetAnchor);

					if (!_targetingSwoosh.enabled)
					{
						_targetingSwoosh.enabled = true;
						_targetingSwoosh.StartSpawn();	
					}
				}
				else
				{
					_targetingSwoosh.enabled = false;
				}
			}
			
			// While another motor is active, finding a target perches the player on its own
			// transform, which starts scan mode's perching; otherwise stale perch state is
			// cleared.
			if (Controller.ActiveMotor != this)
			{
				if (_perchTargetAnchor != null && PlayerController.Instance.PickedUpObject == null)
				{
					PreviousPerchAnchor = null;
					PerchAnchor = Controller.transform;
					Controller.ForceStateAndJumpType(PlayerControllerState.Perching, PlayerJumpType.None);
				}
				else
				{
					PerchSpline = null;
					PerchAnchor = null;
				}

				return;
			}
			
			// After landing, perching ends in scan mode once no target remains, or outside scan
			// mode while still anchored on the player's own transform.
			if (_hasLanded)
			{
				if ((Controller.ScanForPerchPoints && _perchTargetAnchor == null) ||
				    (!Controller.ScanForPerchPoints && PerchAnchor == Controller.transform))
				{
					Controller.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
				}
			}
			
			if (PerchSpline != null)
			{
				PerchAnchor = null;
				if (Controller.MoveState != PlayerMoveState.InAir)
				{
					_hasLanded = true;
					PreviousPerchSpline = PerchSpline;
				}
			}
			
			if (PreviousPerchSpline != null)
			{
				PreviousPerchSpline = null;
			}
			
			// Landing on an anchor records it as PreviousPerchAnchor, which OnPerchRequest and
			// ApplyMotor use to limit snapping back to it.
			if (PerchAnchor != null)
			{	
				if (Controller.MoveState != PlayerMoveState.InAir)
				{
					_hasLanded = true;
					PreviousPerchAnchor = PerchAnchor;
				}
			}
			
			if (PreviousPerchAnchor != null)
			{
				// Squared distances are compared, so the default 2.5 means a squared distance
				// above 6.25 forgets the anchor.
				if ((PreviousPerchAnchor.position - transform.position).sqrMagnitude > ForgetPreviousPerchPositionDistance * ForgetPreviousPerchPositionDistance)
				{
					PreviousPerchAnchor = null;
				}
			}
		}
		
		/// <summary>
		/// A jump after landing either launches ballistically to the current target, arriving after
		/// _timeBetweenPerchJumps seconds, or does a normal jump that leaves the perch.
		/// </summary>
		public override void EvaluateInput()
		{
			if (Controller.Input.JumpDown)
			{
				if (_hasLanded)
				{
					PerchSpline = null;
					Vector3 velocity;
					if (_perchTargetAnchor != null)
					{
						_timePerchPullEnabled = Time.time + _timeBetweenPerchJumps; 
						
						velocity = Playful.Unity.Physics.Ballistics.CalculateLaunchVelocity(
								Controller.transform.position,
								_perchTargetAnchor.position,
								-UnityEngine.Physics.gravity.y,
								_timeBetweenPerchJumps);

						Controller.ForceJumpWithVelocity(velocity, PlayerJumpType.PerchJump);
						
						// An entry target hands control back to Default; any other target becomes
						// the new anchor with landing reset so Update detects arrival.
						if (_perchTargetAnchorIsEntry)
						{
							Controller.SetDesiredControllerState(PlayerControllerState.Default);
						}
						else
						{
							PerchAnchor = _perchTargetAnchor;
							_hasLanded = false;
						}

						Controller.ScanForPerchPoints = false;
					}
					else
					{
						velocity = Controller.Input.WorldSpaceInput * JumpHorizontalSpeed + Vector3.up * PlayerController.CalculateJumpSpeed(Controller.NormalJumpHeight);
						Controller.ForceJumpWithVelocity(velocity, PlayerJumpType.Normal);
						Controller.SetDesiredControllerState(PlayerControllerState.Default);	
						PerchAnchor = null;
					}
				}
				else
				{
					// Before landing, a double jump is allowed only with no anchor or when more
					// than 1 unit from it, since the squared distance is compared with 1.
					if (PerchAnchor == null || (PerchAnchor.transform.position - transform.position).sqrMagnitude > 1.0f)
					{
						Controller.DoubleJump(Controller.Input.WorldSpaceInput * JumpHorizontalSpeed);
						Controller.SetDesiredControllerState(PlayerControllerState.Default);
					}
				}
			}
			
			if (Controller.ActionState == PlayerActionState.None && Controller.Input.ActionButtonDown && Controller.TailSwipeEnabled)
			{
				Controller.TailSwipe(Vector3.zero);
			}
		}
		
		/// <summary>
		/// Casts down from PerchRaycastHeight above the target over PerchRaycastHeight plus
		/// PerchRaycastDistance, so the defaults reach 1 unit below it, and snaps the target to any
		/// hit surface.
		/// </summary>
		private Vector3 GetPerchVelocity(Vector3 targetPosition)
		{
			if (UnityEngine.Physics.Raycast(targetPosition + Vector3.up * PerchRaycastHeight, Vector3.down, out RaycastHit hitInfo, PerchRaycastDistance + PerchRaycastHeight))
			{
				targetPosition = hitInfo.point;
			}

			// Offset divided by PerchClosingDistance and clamped to length 1 gives full
			// PerchVelocity until within that distance, then a linear slowdown: 0.05 away with
			// defaults gives 2.
			var velocity = Vector3.ClampMagnitude((targetPosition - transform.position) / PerchClosingDistance, 1.0f) * PerchVelocity;
			if (Controller.Velocity.y < 0.0f && velocity.y < 0.0f)
			{
				// If we're falling right now, fall FASTER
				velocity.y = Controller.Velocity.y;
			}
			return velocity;
		}

		/// <summary>
		/// The pull is skipped until _timePerchPullEnabled passes, but turning toward the stick
		/// still applies.
		/// </summary>
		private void ApplyPerch()
		{
			if (Time.time > _timePerchPullEnabled)
			{
				var targetPosition = PerchAnchor.position;

				var velocity = GetPerchVelocity(targetPosition);
				
				Controller.Velocity = velocity;
				Controller.SetXZVelocity(velocity);
				Controller.SetTargetVelocity(Vector3.zero);
			}
			
			ApplyPerchLook();
		}

		private void ApplyPerchLook()
		{
			if (Controller.Input.WorldSpaceInput.ExceedsNominalMagnitude())
			{
				Controller.VisualController.SetLookForwardLerpTarget(Controller.Input.WorldSpaceInput, _perchRotationLerpSpeed);
			}
		}
		
		/// <summary>
		/// Searches a 7.5 radius, skipping the Player layer but including triggers, and keeps the
		/// candidate whose horizontal direction best matches the stick.
		/// </summary>
		private void FindBestPerchTarget()
		{
			if (!Controller.Input.WorldSpaceInput.ExceedsNominalMagnitude())
			{
				return;
			}
			
			var navigation = new Vector3(Controller.Input.WorldSpaceInput.x, 0.0f, Controller.Input.WorldSpaceInput.z).normalized;
			var colliders = UnityEngine.Physics.OverlapSphere(transform.position, 7.5f, ~(1 << LayerMask.NameToLayer("Player")), QueryTriggerInteraction.Collide);
			var bestHeading = 0.0f;
			for (var i = 0; i < colliders.Length; i++)
			{
				Transform anchor = null;
				
				var perchPoint = colliders[i].gameObject.GetComponent<PlayerPerchPoint>();

				var isAnchor = true;
				
				if (perchPoint != null)
				{
					// A PlayerPerchPoint uses its AnchorOverride when one is set; entry components
					// are only considered while not scanning.
					anchor = perchPoint.AnchorOverride != null
						? perchPoint.AnchorOverride
						: perchPoint.transform;
					
					isAnchor = false;
				}
				else if (!Controller.ScanForPerchPoints)
				{
					var perchPointEntry = colliders[i].gameObject.GetComponent<PlayerPerchPointEntry>();
					if (perchPointEntry != null)
					{
						anchor = perchPointEntry.transform;
					}
				}
				
				if (anchor == null || anchor == PerchAnchor)
				{
					continue;
				}

				// The candidate is flattened to the player's height, so height differences do not
				// affect the heading score.
				var anchorTangent = new Vector3(anchor.position.x, this.transform.position.y, anchor.position.z) - this.transform.position;

				var dot = Vector3.Dot(anchorTangent, navigation);
				if (dot <= 0.0f)
				{
					continue;
				}

				// Dividing by length turns the dot into a cosine. Example: a candidate 45 degrees
				// off scores 0.707 and fails the 0.75 threshold outside scan mode.
				dot /= anchorTangent.magnitude;
				var threshold = Controller.ScanForPerchPoints ? targetThresholdScan : targetThreshold;
				if (dot < threshold || dot <= bestHeading)
				{
					continue;
				}

				bestHeading = dot;
				_perchTargetAnchor = anchor;
				_perchTargetAnchorIsEntry = isAnchor;
			}
		}
		
		/// <summary>
		/// Probes the spline nearest to a point one input step ahead of _lastTargetPoint and locks
		/// the direction if that spline segment agrees with the input by at least
		/// ForwardInputDotThreshold.
		/// </summary>
		private void EstablishInput(Vector3 forward)
		{
			var forwardPoint = _lastTargetPoint + forward;
			var ratio = PerchSpline.GetClosestPointParam(forwardPoint);
			var splinePoint = PerchSpline.GetPositionOnSpline(ratio);

			// After a brake, the input must turn below InputResetDot against the locked input
			// before a direction can lock again.
			if (_inputBroken)
			{
				var d = Vector3.Dot(_lockedInput, forward);
				if (d < InputResetDot)
				{
					_inputBroken = false;
				}
				else
				{
					_lockedInputSign = 0.0f;
					return;
				}
			}
			
			var dot = Vector3.Dot((splinePoint - _lastTargetPoint).normalized, forward);
			if (dot < ForwardInputDotThreshold)
			{
				_lockedInputSign = 0.0f;
			}
			else
			{
				_lockedInputSign = Mathf.Sign(ratio - _lastTargetRatio);
				_lockedInput = forward;
			}
			
			_inputAwayDuration = 0.0f;
		}

		/// <summary>
		/// Walks along the spline by advancing the parameter by speed divided by length each step.
		/// Example: length 12, speed 6 and deltaTime 0.02 add 0.01.
		/// </summary>
		private void ApplySplinePerch()
		{
			var perchMotion = Controller.Input.WorldSpaceInput * PerchWalkSpeed;
			
			var perchMotionSpeed = perchMotion.magnitude;
			var splineInverseLength = 1.0f / PerchSpline.Length;

			// A locked direction is dropped when the stick is released and re-evaluated when the
			// stick turns past InputResetDot; with no lock, establishing is retried each step.
			if (_lockedInputSign != 0.0f)
			{
				var isZeroInput = Controller.Input.WorldSpaceInput.sqrMagnitude == 0.0f;

				if(isZeroInput)
				{
					_lockedInputSign = 0.0f;
				}
				else if(Vector3.Dot(_lockedInput, Controller.Input.WorldSpaceInput) < InputResetDot)
				{
					EstablishInput(Controller.Input.WorldSpaceInput);
				}
			}
			else
			{
				EstablishInput(Controller.Input.WorldSpaceInput);
			}    

			Vector3 targetPoint;
			if (_lockedInputSign != 0.0f)
			{
				// Stays 0 until the input has disagreed for InputBreakBeginDuration, then rises
				// linearly; with defaults, 0.375 seconds away gives 0.5 and halves the speed.
				var breakFraction = Mathf.Max(0.0f, (_inputAwayDuration - InputBreakBeginDuration) / InputBreakStopDuration);

				var speed = Controller.Input.WorldSpaceInput.magnitude * PerchWalkSpeed;
				speed = Mathf.Lerp(speed, 0.0f, breakFraction);
				
				var nextRatio = _lastTargetRatio + (_lockedInputSign * speed * splineInverseLength * Time.deltaTime);
				
				targetPoint = PerchSpline.GetPositionOnSpline(nextRatio);

				perchMotion = targetPoint - _lastTargetPoint;
				perchMotion.y = 0.0f;
				perchMotion.Normalize();

				if (Vector3.Dot(perchMotion, Controller.Input.WorldSpaceInput) < InputRampDot)
				{
					_inputAwayDuration += Time.deltaTime;
				}
				
				perchMotion *= Mathf.Lerp(perchMotionSpeed, 0.0f, breakFraction);
				
				_lastTargetRatio = nextRatio;
				_lastTargetPoint = targetPoint;

				// A full brake stops walking and marks the input broken so the same stick
				// direction does not restart it.
				if (breakFraction >= 1.0f)
				{
					_lockedInputSign = 0.0f;
					_inputBroken = true;
				}
			}
			else
			{
				// Without a locked direction the player holds its last spline point and only
				// turns.
				targetPoint = _lastTargetPoint;
				perchMotion = Vector3.zero;
				
				ApplyPerchLook();
			}

			// Velocity pulls toward the spline point while the target XZ velocity carries the
			// walking motion.
			var velocity = GetPerchVelocity(targetPoint);
			
			Controller.Velocity = velocity;
			Controller.SetXZVelocity(velocity);
			Controller.SetTargetXZVelocity(perchMotion);

			// Within 0.5 of an end, pushing the stick outward past that end detaches the player,
			// so the next ApplyMotor drops to Default.
			if (IsWithinThreshold(PerchSpline, 0.5f))
			{
				GetNearestEnd(PerchSpline, out var nearestPoint, out var entryDirection);
				entryDirection.y = 0.0f;
				if (Vector3.Dot(entryDirection, Controller.Input.WorldSpaceInput) < 0.0f)
				{
					PerchSpline = null;
					PerchAnchor = null;
				}
			}
		}
		
		/// <summary>
		/// The spline takes priority over an anchor, and every path returns false.
		/// </summary>
		public override bool ApplyMotor()
		{
			if (PerchSpline != null)
			{
				ApplyPerchLook();
				ApplySplinePerch();
			}
			else if (PerchAnchor != null)
			{
				// While rising away from the anchor just left, the pull is skipped so the jump is
				// not pulled back.
				if (PerchAnchor == PreviousPerchAnchor && Controller.Velocity.y > 0.0f)
				{
					return false;
				}
				
				ApplyPerch();
			}
			else
			{
				Controller.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
				PerchSpline = null;
				PerchAnchor = null;
				_lockedInputSign = 0.0f;
				_inputBroken = false;
			}

			return false;
		}
		#endregion
	}
}
