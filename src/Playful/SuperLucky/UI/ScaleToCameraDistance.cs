/*
 * Rescales the object each frame so its size follows its distance from the main camera's plane and
 * the camera's field of view.
 */
using UnityEngine;
using Camera = UnityEngine.Camera;

namespace Playful.SuperLucky.Ui
{
	public class ScaleToCameraDistance : MonoBehaviour
	{
		private const float    DefaultCameraDistance = 15;
		private const float    DefaultFieldOfView    = 55;

		private						Vector3		 _initialScale;
		private					  float		 _defaultFovDivisor;

		private void Start()
		{
			_initialScale    = transform.localScale / DefaultCameraDistance;
			_defaultFovDivisor = Mathf.Sin(Mathf.Deg2Rad * DefaultFieldOfView);
		}

		private void Update()
		{
			UnityEngine.Camera camera = UnityEngine.Camera.main;

			if (camera == null)
				return;

			Plane cameraPlane               = new Plane(camera.transform.forward, camera.transform.position);
			float distanceFromCameraToObject = cameraPlane.GetDistanceToPoint(transform.position);
			float fovScale = Mathf.Sin(camera.fieldOfView * Mathf.Deg2Rad) / _defaultFovDivisor;
			
			// Example: at distance 15 with a 55 degree field of view the scale equals the initial
			// one; at distance 30 it doubles.
			transform.localScale = _initialScale * distanceFromCameraToObject * fovScale;
		}
	}
}
