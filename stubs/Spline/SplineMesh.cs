// Stand-in for the spline package's SplineMesh: the mesh built along a spline (no mesh is built here).
using UnityEngine;

public class SplineMesh : MonoBehaviour
{
    public Spline spline;
}
