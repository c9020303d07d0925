/*
 * Camera motor that each update chooses its VR camera settings, trying zone settings first, then
 * checkpoint, then default, and scales its transform by an IPD factor. CalculatePositionFromOrigin
 * builds a target from the tracked object's position, a rotated offset and a velocity lead, then
 * constrains it by zone, path, Y limits and repellers. DoMotorUpdate sets rotation before position
 * and moves toward the target by blending a thrust-limited velocity with a lerp-based catch-up
 * velocity. Warp clears the extra offset and velocity and snaps the camera to the target.
 */
using Playful.SuperLucky.Scripts.EditorHelpers;
using Playful.Unity.Utility;
using UnityEngine;

namespace Playful.SuperLucky.Camera {
	[CopyableComponent]
	public class CurveTrackingCamera : CameraMotor {

		[SerializeField]
		private float _trackPredictionTime = 0.15f;

		[SerializeField]
		private float _nonAccelerationGain = 3f;

		/// <summary>
		/// Reassigned at the start of every DoMotorUpdate and read throughout the position code, so
		/// it must be non-null whenever Tracking is set.
		/// </summary>
		public VrCameraSettings VrCameraActiveSettings;

		[SerializeField, Tooltip("[ZGainEnabled must be true] Y Gain when player is moving towards the camera")]
		private float _yGain;

		[SerializeField, Tooltip("[ZGainEnabled must be true] How quickly the camera can be pushed (in units per second) relative to player proximity (velocity falls off as we approach our desired offset)")]
		private float _targetPushVelocity = 2f;
		
		[SerializeField, Tooltip("[ZGainEnabled must be true] How quickly the additional camera offset changes per second.")]
		private float _offsetAcceleration = 2f;
		
		[SerializeField, Tooltip("[ZGainEnabled must be true]")]
		private float _maxZOffset;

		[SerializeField, Tooltip("[ZGainEnabled must be true]")]
		private float _minZOffset = -6f;

		/// <summary>
		/// Added to TargetOffset to form the desired offset. The Z-gain logic moves it between
		/// forward * _minZOffset and forward * _maxZOffset, and Warp resets it to zero.
		/// </summary>
		private Vector3 _extraOffset = Vector3.zero;

		[SerializeField]
		private float _cameraScale = 1;

		private float _internalCameraScale;

		public float CameraScale
		{
			get { return _internalCameraScale; }
			// The equality check means localScale is written only on change. For example,
			// _cameraScale 1 with IPDScale 0.5 gives a uniform scale of (0.5, 0.5, 0.5).
			private set
			{
				if (_internalCameraScale == value)
				{
					return;
				}

				
				_internalCameraScale = value;
				transform.localScale = Vector3.one * _internalCameraScale;
			}
		}

		public override void CalculatePositionFromOrigin(Vector3 origin, bool ignoreGrounded = false) {

			if (Tracking != null) {
				var desiredOffset = VrCameraActiveSettings.TargetOffset + _extraOffset;
				ignoreGrounded = VrCameraActiveSettings.IgnoreGroundedOverride || ignoreGrounded;

				var position = _basePositionOverride ? _overriddenBasePosition : origin;

				// The velocity lead drops Y through the (1,0,1) scale. For example, with origin
				// (0,0,0), identity rotation, offset (0,2,-5), velocity (4,3,0) and prediction
				// 0.15, the result is (0.6, 2, -5).
				var idealTargetPosition = 
					position + 
					transform.rotation * desiredOffset + 
					(Vector3.Scale(Tracking.Velocity * _trackPredictionTime, new Vector3(1f, 0f, 1f)));

				// Unless grounding is ignored, height comes from the last ground contact rather
				// than the current position, so the target's Y does not follow the tracked object
				// mid-air.
				if (!ignoreGrounded)
				{
					idealTargetPosition.y = Tracking.LastGroundContactPosition.y + desiredOffset.y;
				}
				var activeZone = ActiveZone;
				
				// A frozen target keeps its previous value but is still clamped in Y and pushed
				// out of repellers below.
				if (!IsTargetPositionFrozen)
				{
					if (activeZone != null)
					{
						if (activeZone.AllowsForOutsideMotion)
							_targetPosition = idealTargetPosition;
						else
							_targetPosition = activeZone.GetNearestPoint(idealTargetPosition);
					}
					else if (VrCameraActiveSettings.FollowPath)
					{
						_targetPosition = CameraPath.GetNearestPoint(idealTargetPosition, VrCameraActiveSettings.CameraBias );
					}
					else
					{
						_targetPosition = idealTargetPosition;
					}
				}

				if (activeZone != _lastZone)
				{
					// The camera snaps to the target only when entering a zone within 0.25 seconds
					// after LastLevelLoad. _lastZone is updated on every zone change either way.
					if (activeZone != null && Time.time < LastLevelLoad + 0.25f)
					{
						transform.position = _targetPosition;
					}
					_lastZone = activeZone;
				}

				_targetPosition.y = Mathf.Clamp(_targetPosition.y, VrCameraActiveSettings.MinY, VrCameraActiveSettings.MaxY);

				_targetPosition = GetPointOutsideRepeller(_targetPosition);
			}

		}

		private void CalculatePosition(bool ignoreGrounded = false) {
			if (Tracking != null) {
				CalculatePositionFromOrigin(GetTrackingPosition(), ignoreGrounded);
			}
		}

		/// <summary>
		/// Only a CharacterEyes zone copies the player's rotation; otherwise rotation is left as it
		/// is.
		/// </summary>
		private void CalculateRotation()
		{
			var activeZone = ActiveZone;
			if (activeZone != null && activeZone.ActiveZoneType == CameraZone.ZoneType.CharacterEyes) {
				
				transform.rotation = Gameplay.Player.PlayerController.Instance.transform.rotation;
			}
		}

		/// <summary>
		/// The base call always receives true for both flags, whatever was passed in. With
		/// recalculatePosition false, the snap uses the previously computed _targetPosition.
		/// </summary>
		public override void Warp(bool recalculatePosition = true, bool ignoreGrounded = true) {
			_extraOffset = Vector3.zero;
			this.Velocity = Vector3.zero;
			if (recalculatePosition)
			{
				CalculatePosition(ignoreGrounded );
			}
			if (Tracking != null)
			{
				transform.position = _targetPosition;
			}
		
			base.Warp(true, true);
		}

		protected override void OnAllScenesLoaded()
		{
			// Checkpoint settings are restored before AssignDefaultCameraSetting, because that
			// method reads VrCameraActiveSettings for the scale.
			if (CheckpointManager.HasCheckpoint && CheckpointManager.CheckpointScene == Global.GameScenesInterface.PersistentLevelName) {
				VrCameraActiveSettings = CheckpointManager.VrCameraCheckpointSettings;
			}

			AssignDefaultCameraSetting();

			base.OnAllScenesLoaded();
		}
        
		private void AssignDefaultCameraSetting()
		{
			// Prefers the active level's default and falls back to the CameraManager's screen
			// default when the level gives none.
			DefaultVrSettings = Global.GameConfiguration.Instance.ActiveLevelSettings.DefaultVrCameraSettings;
            
			if (DefaultVrSettings == null) {
				DefaultVrSettings = Camera.CameraManager.Instance.DefaultVrScreenCameraSettings;
			}
			CameraScale = _cameraScale * VrCameraActiveSettings.IPDScale;
		}

		protected void UpdateVR()
		{
			CameraScale = _cameraScale * VrCameraActiveSettings.IPDScale;
		}

		public override void DoMotorUpdate()
		{
			// Priority order is zone, then checkpoint, then default. The last branch runs only
			// when no default exists and adopts the current settings as the default.
			if (ActiveZone != null && ActiveZone.VrZoneSettings != null)
			{
				VrCameraActiveSettings = ActiveZone.VrZoneSettings;
			}
			else if (CheckpointManager.HasCheckpoint && CheckpointManager.CheckpointScene == Global.GameScenesInterface.PersistentLevelName) {
				VrCameraActiveSettings = CheckpointManager.VrCameraCheckpointSettings;
			}
			else if (DefaultVrSettings != null)
			{
				VrCameraActiveSettings = DefaultVrSettings;
			}
			else if (VrCameraActiveSettings != null)
			{
				DefaultVrSettings = VrCameraActiveSettings;
			}
			
			UpdateVR();

			if (CenterAnchor != null) {
				CenterAnchor.position = CameraTransform.position;
			}
			
			if (Tracking != null) {
				// Order is important here. Where we are relative to our target is based on rotation,
				// so calculate rotation first.
				CalculateRotation();
				CalculatePosition();

				if (IsFrozen)
				{
					this.Velocity = Vector3.zero;
				}

				// Caps the step at one second so a long frame hitch cannot produce a huge jump.
				float dt = Mathf.Min(Game.SystemDeltaTime, 1.0f);

				// Movement runs only when not frozen, away from the target, and with
				// UseThrustMotor set; otherwise the camera stays put this frame.
				if (!IsFrozen && _targetPosition != transform.position && VrCameraActiveSettings.UseThrustMotor) {
					CameraZone activeZone = ActiveZone;

					// Inside a StopCamera zone, _lastTargetPosition keeps its old value, so the
					// thrust keeps aiming at the last target recorded outside such a zone.
					if (activeZone == null || activeZone.ActiveZoneType != CameraZone.ZoneType.StopCamera)
					{
						_lastTargetPosition = _targetPosition;
					}

					var delta = _lastTargetPosition - transform.position;

					// Search for repelling colliders and move the target position away from them.
					delta = ApplyCollisionAvoidance(delta);

					// Per-axis scale of the remaining gap by SpeedScalar * TargetSpeed. A larger
					// gap asks for a proportionally larger velocity.
					var targetVelocity = Vector3.Scale(delta, VrCameraActiveSettings.SpeedScalar * VrCameraActiveSettings.TargetSpeed);

					if (Tracking != null &&  VrCameraActiveSettings.ZGainEnabled)
					{
						var forward = transform.forward;
						var trackingVelocity = Tracking.Velocity;
						trackingVelocity.y = 0f;

						var targetOffset = MathUtility.GetNearestPointOnRay(forward * _minZOffset, forward, trackingVelocity * VrCameraActiveSettings.ZGainPerUnitOfVelocity);
				
						// The step is limited to min(acceleration, speed) * deltaTime, so a
						// stationary target leaves _extraOffset unchanged. For example,
						// acceleration 2, speed 5 and deltaTime 0.02 give a 0.04-unit step.
						_extraOffset = Vector3.MoveTowards(_extraOffset, targetOffset, Mathf.Min(_offsetAcceleration * Time.deltaTime,
							trackingVelocity.magnitude * Time.deltaTime ));
						// Keeps the offset on the segment from forward * _minZOffset to forward *
						// _maxZOffset; the field defaults are -6 and 0.
						_extraOffset = MathUtility.GetNearestPoint(forward * _minZOffset, forward * _maxZOffset, _extraOffset);

						// A negative dot means the tracked object faces against the camera's
						// forward, so the Y gain is added on top of the offset every such frame.
						if (Vector3.Dot(transform.forward, Tracking.transform.forward) < 0f)
						{
							_extraOffset.y += _yGain * trackingVelocity.magnitude * 1.2f;
						}

						var currentPositionOffset = VrCameraActiveSettings.TargetOffset + _extraOffset;
						currentPositionOffset.y  = 0f;
						var distance = (transform.position -  Tracking.transform.position);
						distance.y = 0f;
					
						var distanceDesired = currentPositionOffset.magnitude;
						var currentDistance = distance.magnitude;
					
						if (currentDistance < distanceDesired)
						{
							// For example, with a desired distance of 5 and a current distance of
							// 3, proximity is 0.4. With push velocity 2 and deltaTime 0.02, the
							// camera moves back 0.016 units.
							var proximity = 1f - Mathf.Clamp01(currentDistance / distanceDesired);
							var pushDistance = proximity * _targetPushVelocity * Time.deltaTime;
							transform.position -= transform.forward * pushDistance;
						}
					}

					var zDistance = Mathf.Abs(Tracking.Position.z - transform.position.z);
					// For example, with CloseZ 4 and zDistance 3, the camera is moved 1 unit
					// backward along its forward, but only when there is no zone or the zone
					// allows outside motion.
					if (zDistance < VrCameraActiveSettings.CloseZ) {

						if (activeZone == null || activeZone.AllowsForOutsideMotion) {
							transform.position -= transform.forward * (VrCameraActiveSettings.CloseZ - zDistance);
						}
					}

					var horizontalVelocity = new Vector3(this.Velocity.x, 0f, this.Velocity.z);
					var verticalVelocity = new Vector3(0f, this.Velocity.y, 0f);
					var targetHorizontalVelocity = new Vector3(targetVelocity.x, 0f, targetVelocity.z);
					// Horizontal and vertical velocities move toward their targets separately,
					// each by at most Thrust * dt and each clamped to MaxVelocity. Their sum is
					// clamped again.
					var newHorizontalVelocity = Vector3.MoveTowards(horizontalVelocity, targetHorizontalVelocity, VrCameraActiveSettings.Thrust * dt);
					newHorizontalVelocity = Vector3.ClampMagnitude(newHorizontalVelocity, VrCameraActiveSettings.MaxVelocity);
					var targetVerticalVelocity = new Vector3(0f, targetVelocity.y, 0f);
					var newVerticalVelocity = Vector3.MoveTowards(verticalVelocity, targetVerticalVelocity, VrCameraActiveSettings.Thrust * dt);
					newVerticalVelocity = Vector3.ClampMagnitude(newVerticalVelocity, VrCameraActiveSettings.MaxVelocity);
					this.Velocity = newHorizontalVelocity + newVerticalVelocity;
					this.Velocity = Vector3.ClampMagnitude(this.Velocity, VrCameraActiveSettings.MaxVelocity);

					var moveToTarget = new Vector3(_targetPosition.x, transform.position.y, _targetPosition.z);
					// Moves a fixed fraction of the remaining gap each frame. For example, with dt
					// 0.02 and gain 3, 6% of a 10-unit gap is 0.6 units, or 30 units per second
					// before clamping.
					var predictiveVelocity = (Vector3.Lerp(transform.position, moveToTarget, dt * _nonAccelerationGain) - transform.position) / dt;
					predictiveVelocity = Vector3.ClampMagnitude(predictiveVelocity, VrCameraActiveSettings.MaxVelocity);

					var moveToTargetYOnly = new Vector3(transform.position.x, _targetPosition.y, transform.position.z);
					var predictiveYVelocity = (Vector3.Lerp(transform.position, moveToTargetYOnly, dt * _nonAccelerationGain) - transform.position) / dt;
					predictiveYVelocity = Vector3.ClampMagnitude(predictiveYVelocity, VrCameraActiveSettings.MaxVelocity);
				
					// The non-accelerated values move at a static speed, so they bring the camera back into
					// position quickly when exiting a room or being teleported.
					var combinedPredictiveVelocity = predictiveVelocity + predictiveYVelocity;
					combinedPredictiveVelocity = Vector3.ClampMagnitude(combinedPredictiveVelocity, VrCameraActiveSettings.MaxVelocity);

					// The clamp is written back into the settings object itself. With a proportion
					// of 0.25, the step is 75% thrust motion plus 25% catch-up motion, and both
					// are already multiplied by dt.
					VrCameraActiveSettings.GainCameraProportion = Mathf.Clamp01(VrCameraActiveSettings.GainCameraProportion);
					var normalVelocity = this.Velocity * dt * (1f - VrCameraActiveSettings.GainCameraProportion);
					var gainVelocity = combinedPredictiveVelocity * dt * VrCameraActiveSettings.GainCameraProportion;
					Vector3 totalVelocity = gainVelocity + normalVelocity;
					// The total is a displacement for this frame, so its cap is MaxVelocity * dt
					// rather than MaxVelocity.
					totalVelocity = Vector3.ClampMagnitude(totalVelocity, VrCameraActiveSettings.MaxVelocity * dt);
				
					transform.position += totalVelocity;
					
				}
			}
		}
	}
}
