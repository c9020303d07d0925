using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// HelperFunctions' pieces for effects and tweens: easing, child lookups, camera range, ground below.
/// </summary>
public static partial class HelperFunctions
{
    /// <summary>
    /// Eases a 0..1 progress in and out along a half cosine: slow at both ends, 0.5 at the middle.
    /// </summary>
    public static float CalculateSineLerpProgress(float progress)
    {
        return 0.5f - 0.5f * Mathf.Cos(Mathf.Clamp01(progress) * Mathf.PI);
    }

    /// <summary>
    /// Every T on the component's object and its children, inactive ones included.
    /// </summary>
    public static List<T> FindComponentsInChildren<T>(this Component component)
    {
        var found = new List<T>();
        component.GetComponentsInChildren(true, found);
        return found;
    }

    /// <summary>
    /// Puts the object and all of its children, at any depth, on the given layer.
    /// </summary>
    public static void SetChildObjectLayers(this GameObject gameObject, int layer)
    {
        SetChildObjectLayers(gameObject.transform, layer);
    }

    public static void SetChildObjectLayers(this Component component, int layer)
    {
        component.gameObject.layer = layer;
        foreach (Transform child in component.transform)
        {
            SetChildObjectLayers(child, layer);
        }
    }

    /// <summary>
    /// The world-space centre of a box collider.
    /// </summary>
    public static Vector3 GetCenter(BoxCollider box)
    {
        return box.transform.TransformPoint(box.center);
    }

    /// <summary>
    /// True when the main camera is no farther than maxDistance from the transform.
    /// </summary>
    public static bool InRangeOfCamera(Transform transform, float maxDistance)
    {
        UnityEngine.Camera camera = UnityEngine.Camera.main;
        return camera != null && (camera.transform.position - transform.position).sqrMagnitude <= maxDistance * maxDistance;
    }

    /// <summary>
    /// True when a collider lies within maxDistance straight below the point.
    /// </summary>
    public static bool IsAnythingBelowPoint(Vector3 point, float maxDistance)
    {
        return Physics.Raycast(point, Vector3.down, maxDistance);
    }
}
