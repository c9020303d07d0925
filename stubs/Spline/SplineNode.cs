// Stand-in for the spline package's SplineNode: a control point of a Spline, placed by its
// transform, with a custom value the spline interpolates.
using UnityEngine;

public class SplineNode : MonoBehaviour
{
    public float customValue;
}
