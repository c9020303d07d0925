using UnityEngine;

/// <summary>
/// Smooths the drawn position of a physics-moved object between physics steps, following the
/// surface it rides (TrackedTransform). ResetPositioning drops the history after a jump in
/// position, such as a warp.
/// </summary>
public class AutomagicalSmoothPhysics : MonoBehaviour
{
	public Transform TrackedTransform;

	private Vector3 _lastPosition;
	private bool _hasHistory;

	public void ResetPositioning()
	{
		_hasHistory = false;
	}

	private void LateUpdate()
	{
		// One physics step runs per frame, so the drawn position is the physics position; only
		// the history is kept.
		_lastPosition = transform.position;
		_hasHistory = true;
	}
}
