using UnityEngine;

/// <summary>
/// Keeps this object turned toward Target, after everything has moved for the frame.
/// </summary>
public class FaceTarget : MonoBehaviour
{
	public Transform Target;

	void LateUpdate()
	{
		if (Target != null)
		{
			transform.LookAt(Target);
		}
	}
}
