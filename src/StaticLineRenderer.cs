using UnityEngine;

/// <summary>
/// A line through a fixed number of points, set one by one.
/// </summary>
public class StaticLineRenderer : MonoBehaviour
{
	private Vector3[] _points = new Vector3[0];

	public int PositionCount
	{
		get { return _points.Length; }
		set { System.Array.Resize(ref _points, Mathf.Max(0, value)); }
	}

	public Vector3 this[int index]
	{
		get { return _points[index]; }
		set { _points[index] = value; }
	}
}
