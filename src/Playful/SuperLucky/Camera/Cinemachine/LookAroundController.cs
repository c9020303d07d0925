using Playful.SuperLucky.Input;
using Playful.Unity.Events;
using Playful.Unity.Utility;
using UnityEngine;

namespace Playful.SuperLucky.Camera.Cinemachine {
	/// <summary>
	/// Sways the active virtual camera up to 12 degrees around a home rotation while the right
	/// stick is pushed, easing back when it is released.
	/// </summary>
	public class LookAroundController : Element
	{
		private Vector3 _cinemachineLookForward;
		
		const float _smoothTimeWithInput = 2.0f;
		const float _smoothTimeNoInput = 0.8f;
		private Vector3 _smoothSpeed;
		
		// The amount that we want to rotate by in both directions, in degrees
		const float _maxAngleRotation = 12.0f;

		private Quaternion _homeRotation;
		[HideInInspector]
		public bool IsActive;
		float _angularVelocity;

		private void Start() {
			Events.RegisterEventHandler<LookAroundEvent>(OnLookAroundEvent);
		}

		private void OnLookAroundEvent(LookAroundEvent e) {
			IsActive = e.Active;
			
			if (IsActive) {
				_homeRotation = e.HomeRotation;
			}
		}
		
		/// <summary>
		/// Does nothing while the brain is blending, so the sway never fights a camera transition.
		/// </summary>
		public void HandleRotation() {
			if (CameraManager.Instance.CinemachineBrain.IsBlending) {
				return;
			}
			
			var cachedCamera = CameraManager.Instance.CinemachineBrain.ActiveVirtualCamera.VirtualCameraGameObject;

			// See if player input is pushing us away from the default
			float horizontal = GlobalInputManager.RightStick.X * (PersistentSettings.Instance.HorizontalCameraInputInverted ? -1 : 1);
			// Vertical is negated by default, the reverse of horizontal, so that an uninverted
			// upward push pitches the camera up about Vector3.right.
			float vertical = GlobalInputManager.RightStick.Y * (PersistentSettings.Instance.VerticalCameraInputInverted ? 1 : -1);

			// The amount of smoothing we want
			float smoothTime = _smoothTimeWithInput;

			// Adjust smoothing if player is letting go of stick
			if (MathUtility.IsZero(GlobalInputManager.RightStick.Value.magnitude)) {
				// A shorter smooth time on release makes the return to home quicker than the push
				// away.
				smoothTime = _smoothTimeNoInput;
			}

			// Generate the target rotation
			Quaternion targetRotation = _homeRotation * 
			                            Quaternion.AngleAxis(_maxAngleRotation * vertical, Vector3.right) * 
			                            Quaternion.AngleAxis(_maxAngleRotation * horizontal, Vector3.up);
			
			// Angular distance we still have to travel
			float angularDelta = Quaternion.Angle(cachedCamera.transform.rotation, targetRotation);
			
			// The zero check also guards the division below.
			if (angularDelta > 0f)
			{
				// Smooth damp the angular distance remaining
				float smoothedAngle = Mathf.SmoothDampAngle(angularDelta, 0f, ref _angularVelocity, smoothTime);
				
				// Convert smoothed angle to a lerp parameter
				smoothedAngle = 1.0f - (smoothedAngle / angularDelta);
				
				// Rotate at the rate defined by smooth damping
				cachedCamera.transform.rotation = Quaternion.Slerp(cachedCamera.transform.rotation, targetRotation, smoothedAngle);
			}
		}
	}
}
