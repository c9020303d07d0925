/*
 * On Start, points the sibling CinemachineFreeLook's LookAt and Follow at the tracking point's
 * transform. It leaves the camera untouched if either the tracking point or that component is
 * missing.
 */
using Cinemachine;
using UnityEngine;

namespace Playful.SuperLucky.Camera.Cinemachine {
	public class FreeLookCameraTargetPlayerOnStart : MonoBehaviour {
		[SerializeField]
		private CameraTrackingTargetPositioner _trackingPoint;
		[SerializeField]
		private bool _lookAtPlayer = true;
		[SerializeField]
		private bool _followPlayer = true;

		void Start() {
			var freeLookCamera = GetComponent<CinemachineFreeLook>();
			
			if (_trackingPoint != null && freeLookCamera != null) {
				freeLookCamera.LookAt = _trackingPoint.transform;
				freeLookCamera.Follow = _trackingPoint.transform;
			}
		}
	}
}
