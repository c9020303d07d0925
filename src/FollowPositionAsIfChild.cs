using UnityEngine;

/// <summary>
/// Keeps this object where it would be as a child of ToFollow, without being one. Detach stops
/// the following and leaves the object where it is.
/// </summary>
public class FollowPositionAsIfChild : MonoBehaviour
{
	public Transform ToFollow;

	private Vector3 _localOffset;
	private Quaternion _localRotation;
	private Transform _offsetTarget;

	public void Detach()
	{
		ToFollow = null;
	}

	private void LateUpdate()
	{
		if (ToFollow == null)
		{
			_offsetTarget = null;
			return;
		}

		if (_offsetTarget != ToFollow)
		{
			_offsetTarget = ToFollow;
			_localOffset = ToFollow.InverseTransformPoint(transform.position);
			_localRotation = Quaternion.Inverse(ToFollow.rotation) * transform.rotation;
		}

		transform.position = ToFollow.TransformPoint(_localOffset);
		transform.rotation = ToFollow.rotation * _localRotation;
	}
}
