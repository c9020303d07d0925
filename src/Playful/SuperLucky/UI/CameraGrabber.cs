using UnityEngine;


namespace Playful.SuperLucky.Ui
{
	using Playful.SuperLucky.Camera;
	
	/// <summary>
	/// Assigns the main camera to this canvas if it has no camera yet
	/// </summary>
	public class CameraGrabber : MonoBehaviour
	{
		[SerializeField]
		private Canvas _canvasForCamera = null;
		
		void Start()
		{
			// A camera already assigned on the canvas is kept. CameraMotor.Instance must exist by
			// Start.
			if(_canvasForCamera != null && _canvasForCamera.worldCamera == null) {
				_canvasForCamera.worldCamera = CameraMotor.Instance.MyCamera;
			}
		}
	}
}
