using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Something characters may turn their heads toward. Enabled points register themselves so the
/// nearest one ahead of a looker can be found.
/// </summary>
public class PointOfInterest : MonoBehaviour
{
	/// <summary>
	/// The search distance used when a caller gives none.
	/// </summary>
	public const float DefaultMaximumDistance = 10f;

	private static readonly List<PointOfInterest> _active = new List<PointOfInterest>();

	public PointOfInterestType Type = PointOfInterestType.Default;

	/// <summary>
	/// Effect played on the player when it starts looking here; empty for none.
	/// </summary>
	public string PlayerLookEffect;

	private void OnEnable()
	{
		_active.Add(this);
	}

	private void OnDisable()
	{
		_active.Remove(this);
	}

	/// <summary>
	/// The nearest enabled point within maximumDistance of position and in front of it (on the
	/// side direction points to), that passes the filter; only Player points when onlyPlayer is
	/// set. A direction filter, given the direction and the offset to a point, replaces the
	/// in-front test. Null when there is none.
	/// </summary>
	public static PointOfInterest CalculateNearest(Vector3 position, Vector3 direction, float maximumDistance = DefaultMaximumDistance,
		bool onlyPlayer = false, Func<PointOfInterest, bool> filter = null, Func<Vector3, Vector3, bool> directionFilter = null)
	{
		PointOfInterest nearest = null;
		float nearestSqr = maximumDistance * maximumDistance;
		foreach (PointOfInterest poi in _active.ToArray())
		{
			if (poi == null || (onlyPlayer && poi.Type != PointOfInterestType.Player))
			{
				continue;
			}

			Vector3 offset = poi.transform.position - position;
			bool ahead = directionFilter != null ? directionFilter(direction, offset) : Vector3.Dot(offset, direction) >= 0f;
			if (!ahead || offset.sqrMagnitude > nearestSqr)
			{
				continue;
			}

			if (filter != null && !filter(poi))
			{
				continue;
			}

			nearest = poi;
			nearestSqr = offset.sqrMagnitude;
		}

		return nearest;
	}
}
