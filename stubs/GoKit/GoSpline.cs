// Stand-in for GoKit's GoSpline: a path through nodes, straight or a Catmull-Rom curve, sampled by
// the fraction of its length.
using System.Collections.Generic;
using UnityEngine;

public class GoSpline
{
    public List<Vector3> nodes { get; private set; }
    readonly bool _straight;

    public GoSpline(Vector3[] nodes, bool useStraightLines = false) : this(new List<Vector3>(nodes), useStraightLines) { }

    /// <summary>
    /// Reads the nodes from a text resource holding one "x y z" (or "x,y,z") a line; a missing
    /// resource gives a path with no nodes.
    /// </summary>
    public GoSpline(string pathAssetName, bool useStraightLines = false) : this(ReadNodes(pathAssetName), useStraightLines) { }

    static List<Vector3> ReadNodes(string pathAssetName)
    {
        var nodes = new List<Vector3>();
        var asset = Resources.Load<TextAsset>(pathAssetName);
        if (asset == null) return nodes;
        foreach (var line in asset.text.Split('\n'))
        {
            var parts = line.Split(new[] { ' ', ',', '\t', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3) continue;
            var c = System.Globalization.CultureInfo.InvariantCulture;
            nodes.Add(new Vector3(float.Parse(parts[0], c), float.Parse(parts[1], c), float.Parse(parts[2], c)));
        }
        return nodes;
    }

    public GoSpline(List<Vector3> nodes, bool useStraightLines = false)
    {
        this.nodes = nodes;
        // With three or more nodes this stub builds one Catmull-Rom curve, while GoKit's GoSpline
        // uses a quadratic Bezier for exactly three nodes and a cubic Bezier for exactly four.
        _straight = useStraightLines || nodes.Count < 3;
    }

    Vector3 Node(int i) { return nodes[Mathf.Clamp(i, 0, nodes.Count - 1)]; }

    Vector3 SegmentPoint(int i, float t)
    {
        Vector3 p1 = Node(i), p2 = Node(i + 1);
        if (_straight) return Vector3.Lerp(p1, p2, t);
        Vector3 m1 = (p2 - Node(i - 1)) * 0.5f, m2 = (Node(i + 2) - p1) * 0.5f;
        float t2 = t * t, t3 = t2 * t;
        return (2 * t3 - 3 * t2 + 1) * p1 + (t3 - 2 * t2 + t) * m1 + (-2 * t3 + 3 * t2) * p2 + (t3 - t2) * m2;
    }

    float SegmentLength(int i)
    {
        if (_straight) return Vector3.Distance(Node(i), Node(i + 1));
        float length = 0f;
        Vector3 last = Node(i);
        for (int s = 1; s <= 16; s++)
        {
            Vector3 p = SegmentPoint(i, s / 16f);
            length += Vector3.Distance(last, p);
            last = p;
        }
        return length;
    }

    /// <summary>The point at fraction t (0..1) of the path's length.</summary>
    public Vector3 getPointOnPath(float t)
    {
        if (nodes.Count == 0) return Vector3.zero;
        if (nodes.Count == 1) return nodes[0];
        int segments = nodes.Count - 1;
        var lengths = new float[segments];
        float total = 0f;
        for (int i = 0; i < segments; i++) total += lengths[i] = SegmentLength(i);
        if (total <= 0f) return nodes[0];
        float distance = Mathf.Clamp01(t) * total;
        for (int i = 0; i < segments; i++)
        {
            if (distance <= lengths[i] || i == segments - 1)
                return SegmentPoint(i, lengths[i] > 0f ? Mathf.Clamp01(distance / lengths[i]) : 1f);
            distance -= lengths[i];
        }
        return nodes[segments];
    }
}
