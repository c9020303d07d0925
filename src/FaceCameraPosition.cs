using UnityEngine;

/// <summary>
/// Keeps this object's front turned toward the main camera's position, after everything has
/// moved for the frame, staying upright.
/// </summary>
public class FaceCameraPosition : MonoBehaviour
{
	void LateUpdate()
	{
		UnityEngine.Camera camera = UnityEngine.Camera.main;
		if (camera == null)
		{
			return;
		}
		Vector3 toCamera = camera.transform.position - transform.position;
		if (toCamera.sqrMagnitude > 0f)
		{
			transform.rotation = Quaternion.LookRotation(toCamera, Vector3.up);
		}
	}
}
