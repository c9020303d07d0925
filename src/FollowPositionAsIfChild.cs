using UnityEngine;

/// <summary>
/// Keeps this object where it would be as a child of Target, without being one. Detach stops
/// the following and leaves the object where it is.
/// </summary>
public class FollowPositionAsIfChild : MonoBehaviour
{
	public Transform Target;

	private Vector3 _localOffset;
	private Quaternion _localRotation;
	private Transform _offsetTarget;

	public void Detach()
	{
		Target = null;
	}

	private void LateUpdate()
	{
		if (Target == null)
		{
			_offsetTarget = null;
			return;
		}

		if (_offsetTarget != Target)
		{
			_offsetTarget = Target;
			_localOffset = Target.InverseTransformPoint(transform.position);
			_localRotation = Quaternion.Inverse(Target.rotation) * transform.rotation;
		}

		transform.position = Target.TransformPoint(_localOffset);
		transform.rotation = Target.rotation * _localRotation;
	}
}
