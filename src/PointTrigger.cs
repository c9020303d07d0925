using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A point that attacks can reach without a collider. Enabled points register themselves so
/// OverlapSphere can find them.
/// </summary>
public class PointTrigger : MonoBehaviour
{
	private static readonly List<PointTrigger> _active = new List<PointTrigger>();

	private void OnEnable()
	{
		_active.Add(this);
	}

	private void OnDisable()
	{
		_active.Remove(this);
	}

	/// <summary>
	/// The points within radius of center; with a required direction (longer than about 0.3),
	/// only those not behind it.
	/// </summary>
	public static List<PointTrigger> OverlapSphere(Vector3 center, float radius, Vector3 requiredDirection = default(Vector3))
	{
		var found = new List<PointTrigger>();
		bool requiresDirection = requiredDirection.sqrMagnitude > 0.1f;
		foreach (PointTrigger point in _active)
		{
			Vector3 offset = point.transform.position - center;
			if (offset.sqrMagnitude <= radius * radius && (!requiresDirection || Vector3.Dot(offset, requiredDirection) >= 0f))
			{
				found.Add(point);
			}
		}
		return found;
	}
}
