/*
 * Maps progress to a position on a point path. Two or more points use iTween.PointOnPath, one
 * point returns itself, and none gives Vector3.zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathTweener {
    #region Initialization
    public PathTweener(List<Vector3> points) {
        // ToArray copies the list, so later edits to the list don't change the path.
        this.Points = points.ToArray();
    }

    public Vector3[] Points;
    #endregion

    #region Public methods
    public Vector3 GetPoint(float progress) {
        if (Points != null) {
            if (Points.Length > 1) {
                return iTween.PointOnPath(Points, progress);
            } else if (Points.Length == 1) {
                return Points[0];
            }
        }
        return default(Vector3);
    }
    #endregion
}
