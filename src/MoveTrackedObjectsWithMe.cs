using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Carries the transforms that track it (things standing on this platform) by the platform's
/// own movement and turning since the last frame.
/// </summary>
public class MoveTrackedObjectsWithMe : MonoBehaviour
{
	private readonly List<Transform> _tracked = new List<Transform>();
	private Vector3 _lastPosition;
	private Quaternion _lastRotation;

	public void TrackTransform(Transform tracked)
	{
		if (!_tracked.Contains(tracked))
		{
			_tracked.Add(tracked);
		}
	}

	public void UntrackTransform(Transform tracked)
	{
		_tracked.Remove(tracked);
	}

	private void OnEnable()
	{
		_lastPosition = transform.position;
		_lastRotation = transform.rotation;
	}

	private void LateUpdate()
	{
		Quaternion turn = transform.rotation * Quaternion.Inverse(_lastRotation);
		for (int i = _tracked.Count - 1; i >= 0; i--)
		{
			Transform tracked = _tracked[i];
			if (tracked == null)
			{
				_tracked.RemoveAt(i);
				continue;
			}

			// A point on the platform moves by the platform's turn about its old position, then
			// by its shift.
			tracked.position = transform.position + turn * (tracked.position - _lastPosition);
			tracked.rotation = turn * tracked.rotation;
		}

		_lastPosition = transform.position;
		_lastRotation = transform.rotation;
	}
}
