using UnityEngine;

/// <summary>
/// Keeps the object standing upright: after everything has moved for the frame, its tilt is taken
/// away and only its heading around world up is kept.
/// </summary>
public class FaceUpright : MonoBehaviour
{
	void LateUpdate()
	{
		Vector3 forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
		if (forward.sqrMagnitude > 1e-6f)
		{
			transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
		}
	}
}
