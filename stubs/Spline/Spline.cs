// Stand-in for the spline package's Spline: a Catmull-Rom curve through its nodes' current
// positions, sampled by a parameter 0..1 over its length.
using System.Collections.Generic;
using UnityEngine;

public class Spline : MonoBehaviour
{
    public List<SplineNode> splineNodesArray = new List<SplineNode>();

    /// <summary>The nodes in order, missing ones skipped.</summary>
    public SplineNode[] SplineNodes { get { return splineNodesArray.FindAll(n => n != null).ToArray(); } }

    public float Length
    {
        get
        {
            var nodes = SplineNodes;
            float total = 0f;
            for (int i = 0; i < nodes.Length - 1; i++) total += SegmentLength(nodes, i);
            return total;
        }
    }

    public void AddSplineNode(GameObject node)
    {
        splineNodesArray.Add(node.GetComponent<SplineNode>() ?? node.AddComponent<SplineNode>());
    }

    /// <summary>Node positions are read on every query, so there is nothing to rebuild.</summary>
    public void UpdateSpline() { }

    public Vector3 GetPositionOnSpline(float param)
    {
        var nodes = SplineNodes;
        if (nodes.Length == 0) return transform.position;
        int segment = Locate(nodes, param, out float t);
        return segment < 0 ? nodes[0].transform.position : Point(nodes, segment, t);
    }

    public Quaternion GetOrientationOnSpline(float param)
    {
        var nodes = SplineNodes;
        if (nodes.Length < 2) return nodes.Length == 1 ? nodes[0].transform.rotation : transform.rotation;
        int segment = Locate(nodes, param, out float t);
        Vector3 up = Quaternion.Slerp(nodes[segment].transform.rotation, nodes[segment + 1].transform.rotation, t) * Vector3.up;
        Vector3 tangent = Point(nodes, segment, Mathf.Min(t + 0.01f, 1f)) - Point(nodes, segment, Mathf.Max(t - 0.01f, 0f));
        return tangent.sqrMagnitude > 0f ? Quaternion.LookRotation(tangent, up) : nodes[segment].transform.rotation;
    }

    public Vector3 GetNormalToSpline(float param)
    {
        return GetOrientationOnSpline(param) * Vector3.up;
    }

    public float GetCustomValueOnSpline(float param)
    {
        var nodes = SplineNodes;
        if (nodes.Length < 2) return nodes.Length == 1 ? nodes[0].customValue : 0f;
        int segment = Locate(nodes, param, out float t);
        return Mathf.Lerp(nodes[segment].customValue, nodes[segment + 1].customValue, t);
    }

    /// <summary>
    /// The parameter of the point nearest to the given one: sampled every step between start and
    /// end, then narrowed around the best sample for the given number of iterations.
    /// </summary>
    public float GetClosestPointParam(Vector3 point, int iterations = 5, float start = 0f, float end = 1f, float step = 0.01f)
    {
        float best = start, bestDistance = float.MaxValue;
        for (float p = start; p <= end + step * 0.5f; p += step)
        {
            float candidate = Mathf.Min(p, end);
            float distance = (GetPositionOnSpline(candidate) - point).sqrMagnitude;
            if (distance < bestDistance) { bestDistance = distance; best = candidate; }
        }
        for (int i = 0; i < iterations; i++)
        {
            step *= 0.5f;
            foreach (float candidate in new[] { Mathf.Max(best - step, start), Mathf.Min(best + step, end) })
            {
                float distance = (GetPositionOnSpline(candidate) - point).sqrMagnitude;
                if (distance < bestDistance) { bestDistance = distance; best = candidate; }
            }
        }
        return best;
    }

    static Vector3 At(SplineNode[] nodes, int i) { return nodes[Mathf.Clamp(i, 0, nodes.Length - 1)].transform.position; }

    static Vector3 Point(SplineNode[] nodes, int i, float t)
    {
        Vector3 p1 = At(nodes, i), p2 = At(nodes, i + 1);
        Vector3 m1 = (p2 - At(nodes, i - 1)) * 0.5f, m2 = (At(nodes, i + 2) - p1) * 0.5f;
        float t2 = t * t, t3 = t2 * t;
        return (2 * t3 - 3 * t2 + 1) * p1 + (t3 - 2 * t2 + t) * m1 + (-2 * t3 + 3 * t2) * p2 + (t3 - t2) * m2;
    }

    static float SegmentLength(SplineNode[] nodes, int i)
    {
        float length = 0f;
        Vector3 last = At(nodes, i);
        for (int s = 1; s <= 16; s++)
        {
            Vector3 p = Point(nodes, i, s / 16f);
            length += Vector3.Distance(last, p);
            last = p;
        }
        return length;
    }

    /// <summary>The segment holding the parameter and the fraction along it; -1 for a single node.</summary>
    static int Locate(SplineNode[] nodes, float param, out float t)
    {
        t = 0f;
        int segments = nodes.Length - 1;
        if (segments < 1) return -1;
        var lengths = new float[segments];
        float total = 0f;
        for (int i = 0; i < segments; i++) total += lengths[i] = SegmentLength(nodes, i);
        float distance = Mathf.Clamp01(param) * total;
        for (int i = 0; i < segments; i++)
        {
            if (distance <= lengths[i] || i == segments - 1)
            {
                t = lengths[i] > 0f ? Mathf.Clamp01(distance / lengths[i]) : 1f;
                return i;
            }
            distance -= lengths[i];
        }
        return segments - 1;
    }
}
