/*
 * Launches a Rigidbody along a quadratic arc. CreateLaunchWithFalloff samples a Bezier curve into
 * points, sizes the duration from the sampled length, and registers DoTween with GenericTween.
 * Each tick, DoTween moves the body to the path point for the current progress and sets its
 * velocity from that step.
 */
using System.Collections.Generic;
using UnityEngine;

public class VelocityTween {
    public const float PointsPerUnitOfDistance = 0.75f; // used in CreateLaunchWithFalloff.

    #region Initialization
    public VelocityTween(Rigidbody target, List<Vector3> points) {
        this._target = target;
        this._pathTweener = new PathTweener(points);
    }
    #endregion

    #region Public static methods
    /// <summary>
    /// At t = 0.5 this gives 0.25·p0 + 0.5·p1 + 0.25·p2.
    /// </summary>
    public static Vector3 CalculateBezier(Vector3 p0, Vector3 p1, Vector3 p2, float t) {
        return (1 - t) * (1 - t) * p0 + 2 * (1 - t) * t * p1 + t * t * p2;
    }

    public static GenericTween.TweenInstance CreateLaunchWithFalloff(
        Rigidbody target, Vector3 endPosition, float durationPerUnitOfDistance = 0.1f) {
        Vector3 startPosition = target.position;
        Vector3 targetPosition = Vector3.Lerp(startPosition, endPosition, 0.5f);
            
        Vector3 horizontalOffset = endPosition - startPosition;
        horizontalOffset.y = 0;//can get NAN otherwise and explode the velocity.
        // The control point sits above the midpoint by half the horizontal distance, so start
        // (0,0,0) and end (10,0,0) give (5,5,0).
        targetPosition.y += horizontalOffset.magnitude * 0.5f;

        // The point count scales with the control-polygon length, with a minimum of 3. In the
        // example each leg is about 7.07, so 0.75 × 14.14 rounds to 11 points.
        int numPoints = Mathf.Max(Mathf.RoundToInt(
            PointsPerUnitOfDistance *
            ((targetPosition - startPosition).magnitude +
             (endPosition - targetPosition).magnitude)), 3);
        float distance = 0;
        List<Vector3> points = new List<Vector3>(numPoints);
        for (int i = 0; i < numPoints; i++) {
            float progress = (i / (float)(numPoints - 1));
            points.Add(CalculateBezier(startPosition, targetPosition, endPosition,
                                       progress));
            if (i > 0) {
                distance += (points[i] - points[i-1]).magnitude;
            }
        }
        
        float duration = distance * durationPerUnitOfDistance;
        var velocity = new VelocityTween(target, points);
        var instance = GenericTween.Create(target, velocity.DoTween, duration);
        // Maps 0 to 0 and 1 to 0.75 + 0.25 = 1. Its slope falls from about 1.14 to 0.75, so motion
        // slows near the end.
        instance.ProgressConverter = (ratio) => {
            // Slow down towards the end.
            return ratio * PointsPerUnitOfDistance + Mathf.Sin(Mathf.PI * 0.5f * ratio) * 0.25f;
        };
        return instance;
    }
    #endregion

    #region Public methods
    public void DoTween(float progress) {
        // A zero frame delta would cause a division by zero below.
        if (Time.deltaTime <= 0f) {
            return;
        }
        if (_target != null) {
            Vector3 pt = _pathTweener.GetPoint(progress);
            Vector3 previous = _target.transform.position;
            _target.transform.position = pt;   
            if (!_target.isKinematic) {
                _target.velocity = Vector3.zero;
            }
            if (!_target.isKinematic) {
                // The step length is measured from the transform position read before the move;
                // reading the rigidbody's position here may be stale.
                Vector3 dv = pt - previous;
                // Velocity is the step divided by the frame time, so 0.2 units in 0.02 s gives 10
                // units per second.
                _target.velocity = dv / Time.deltaTime;
            }
        }
    }
    #endregion

    #region Internal memory
    private PathTweener _pathTweener;
    private Rigidbody _target;
    #endregion
}
