using System.Collections;
using UnityEngine;

public class SetLookTargetToCamera : MonoBehaviour
{
	private LookAtTarget _target;

	/// <summary>
	/// Polls each frame until a main camera exists, since none may be tagged yet when this starts.
	/// </summary>
	private IEnumerator Start()
	{
		// Find the target if it isn't set
		if (_target == null)
		{
			_target = GetComponent<LookAtTarget>();
		}
		if (_target == null) yield break;

		// Wait for a main camera
		while (Camera.main == null)
		{
			yield return new WaitForEndOfFrame();
		}
		
		// Set the target to the normal camera
		_target.LookTarget = Camera.main.transform;
	}
}
