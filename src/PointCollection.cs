using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A datastructure for grouping together points in space to allow for quick look-ups for points near another certain point often used
/// for avoidance or exclusion of a particular point.
/// </summary>
public class PointCollection
{
    /// <summary>
    /// The width of the box template being stored (x)
    /// </summary>
    protected int _width;

    /// <summary>
    /// The height of the box template being stored (y)
    /// </summary>
    protected int _height;

    /// <summary>
    /// The depth of the box template being stored (z)
    /// </summary>
    protected int _depth;

    /// <summary>
    /// The boxes in which to group the positions provided to store.
    /// </summary>
    protected List<Vector3>[] _boxes;

    /// <summary>
    /// All points being stored inside of this PointCollection.
    /// Used for uniform random distributions.
    /// </summary>
    protected List<Vector3> _allPoints;

    /// <summary>
    /// How wide, tall, and deep each box will be.
    /// </summary>
    public float BoxSize = 4;

    /// <summary>
    /// The lower-left-back corner of the PointCollection.
    /// </summary>
    protected Vector3 _min = Vector3.zero;

    /// <summary>
    /// The upper-right-front corner of the PointCollection.
    /// </summary>
    protected Vector3 _max = Vector3.zero;

    /// <summary>
    /// Points go into _allPoints as well as into a box, so the flat list and the grid always hold
    /// the same points; _boxes stays null until the first point arrives.
    /// </summary>
    public PointCollection()
    {
        _allPoints = new List<Vector3>();
    }

    public int Count { get { return _allPoints.Count; } }

    public List<Vector3> Points { get { return _allPoints; } }
    public Vector3 this[int i] { get { return _allPoints[i]; } }

    /// <summary>
    /// These are per-axis "any" tests, so a point counts as outside the bounds when a single
    /// coordinate is past the edge, not only when all three are.
    /// </summary>
    public bool GEqual(Vector3 a, Vector3 b) { return a.x >= b.x || a.y >= b.y || a.z >= b.z; }
    public bool Less(Vector3 a, Vector3 b) { return a.x < b.x || a.y < b.y || a.z < b.z; }

    public void AddPoint(Vector3 point)
    {
        // _max is exclusive, so a point lying exactly on the upper face still grows the grid by
        // one box on that axis.
        if (GEqual(point, _max) || Less(point, _min))
        {
            ExpandBoxesToFit(point);
        }

        var box = GetBox(point);
        box.Add(point);
        _allPoints.Add(point);
    }

    public void AddRange(IEnumerable<Vector3> points)
    {
        foreach (var p in points)
        {
            AddPoint(p);
        }
    }

    /// <summary>
    /// With no points Random.Range(0, 0) returns 0 and the indexer throws, so callers must check
    /// Count first.
    /// </summary>
    public Vector3 GetRandomPoint()
    {
        var rand = UnityEngine.Random.Range(0, _allPoints.Count);
        return _allPoints[rand];
    }

    public List<Vector3> GetPointsInSphere(Vector3 center, float radius)
    {
        if (_boxes == null)
        {
            return new List<Vector3>();
        }

        // The index getters clamp to the grid, so a sphere reaching past the bounds only scans the
        // edge boxes and never leaves the array.
        var xIndexMin = GetXIndex(center.x - radius);
        var xIndexMax = GetXIndex(center.x + radius);
        var yIndexMin = GetYIndex(center.y - radius);
        var yIndexMax = GetYIndex(center.y + radius);
        var zIndexMin = GetZIndex(center.z - radius);
        var zIndexMax = GetZIndex(center.z + radius);

        List<Vector3> points = new List<Vector3>();
        var r2 = radius * radius;

        for (int x = xIndexMin; x <= xIndexMax; x++)
        {
            for (int y = yIndexMin; y <= yIndexMax; y++)
            {
                for (int z = zIndexMin; z <= zIndexMax; z++)
                {
                    var box = GetBox(x, y, z);
                    if (box != null)
                    {
                        for (int i = 0; i < box.Count; i++)
                        {
                            var p = box[i];
                            // The boxes only narrow the search; this squared-distance test is the
                            // exact check, and it avoids a square root.
                            if ((p - center).sqrMagnitude <= r2)
                            {
                                points.Add(p);
                            }
                        }
                    }
                }
            }
        }

        return points;
    }

    /// <summary>
    /// Same scan as GetPointsInSphere, but it stops at the first hit without building a list.
    /// </summary>
    public bool HasPointsInSphere(Vector3 center, float radius)
    {
        if (_boxes == null)
        {
            return false;
        }

        var xIndexMin = GetXIndex(center.x - radius);
        var xIndexMax = GetXIndex(center.x + radius);
        var yIndexMin = GetYIndex(center.y - radius);
        var yIndexMax = GetYIndex(center.y + radius);
        var zIndexMin = GetZIndex(center.z - radius);
        var zIndexMax = GetZIndex(center.z + radius);

        var r2 = radius * radius;

        for (int x = xIndexMin; x <= xIndexMax; x++)
        {
            for (int y = yIndexMin; y <= yIndexMax; y++)
            {
                for (int z = zIndexMin; z <= zIndexMax; z++)
                {
                    var box = GetBox(x, y, z);
                    if (box != null)
                    {
                        for (int i = 0; i < box.Count; i++)
                        {
                            var p = box[i];
                            if ((p - center).sqrMagnitude <= r2)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Grows the grid to cover the box-aligned cell that holds the point, keeping every old box and
    /// its contents. With BoxSize 4 and point (5, -1, 9), the cell runs from (4, -4, 8) to (8, 0,
    /// 12).
    /// </summary>
    public void ExpandBoxesToFit(Vector3 point)
    {
        // Determine the corners of the new box
        Vector3 newMin = point / BoxSize;
        newMin.x = Mathf.Floor(newMin.x);
        newMin.y = Mathf.Floor(newMin.y);
        newMin.z = Mathf.Floor(newMin.z);
        newMin = newMin * BoxSize;

        var size = new Vector3(BoxSize, BoxSize, BoxSize);
        Vector3 newMax = newMin + size;

        // if there are no boxes just set this first one
        if (_boxes == null)
        {
            _boxes = new List<Vector3>[1];
            _boxes[0] = new List<Vector3>();

            _width = 1;
            _height = 1;
            _depth = 1;

            _min = newMin;
            _max = newMax;

            return;
        }

        // Determine the corners of the new bounds
        newMin = Vector3.Min(newMin, _min);
        newMax = Vector3.Max(newMax, _max);

        // Determine the new dimensions
        // - the dimensions grow to fit the new box
        var dimesions = ((newMax + (size * 0.5f)) - newMin) / BoxSize;
        int newWidth = Mathf.FloorToInt(dimesions.x);
        int newHeight = Mathf.FloorToInt(dimesions.y);
        int newDepth = Mathf.FloorToInt(dimesions.z);

        // And make the new list of boxes to fit
        List<Vector3>[] newBoxes = new List<Vector3>[newWidth * newHeight * newDepth];

        // Determine the indices of the old boxes into the new box set
        var indices = ((_min + (size * 0.5f)) - newMin) / BoxSize;
        int xIndex = Mathf.FloorToInt(indices.x);
        int yIndex = Mathf.FloorToInt(indices.y);
        int zIndex = Mathf.FloorToInt(indices.z);

        // Adjust all of the old boxes based on the new bounds
        for (int z = 0; z < _depth; z++)
        {
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    var box = GetBox(x, y, z);

                    int newX = x + xIndex;
                    int newY = y + yIndex;
                    int newZ = z + zIndex;
                    // Flat index order is x fastest, then y, then z. GetBox(x, y, z) uses the same
                    // formula, so the two must change together.
                    int newIndex = (newZ * (newWidth * newHeight)) + (newY * newWidth) + newX;

                    newBoxes[newIndex] = box;
                }
            }
        }

        // If there are any new spaces that don't have any points in them, put an empty list there.
        for (int i = 0; i < newBoxes.Length; i++)
        {
            if (newBoxes[i] == null)
            {
                newBoxes[i] = new List<Vector3>();
            }
        }

        _boxes = newBoxes;

        _min = newMin;
        _max = newMax;

        _width = newWidth;
        _height = newHeight;
        _depth = newDepth;
    }

    private List<Vector3> GetBox(Vector3 point)
    {
        var x = GetXIndex(point.x);
        var y = GetYIndex(point.y);
        var z = GetZIndex(point.z);
        return GetBox(x, y, z);
    }

    private List<Vector3> GetBox(int x, int y, int z)
    {
        var i = (z * (_width * _height)) + (y * _width) + x;
        // Bad combinations of per-axis indices can wrap into another row and still pass this
        // check; only an index outside the flat array gives null.
        if (i < 0 || i >= _boxes.Length)
        {
            return null;
        }
        return _boxes[i];
    }

    public int GetXIndex(float x)
    {
        // Before the first point _width is 0, which would make the clamp range [0, -1]; the null
        // checks on _boxes in the sphere queries keep this from being reached.
        return Mathf.Clamp(Mathf.FloorToInt((x - _min.x) / BoxSize), 0, _width - 1);
    }

    public int GetYIndex(float y)
    {
        return Mathf.Clamp(Mathf.FloorToInt((y - _min.y) / BoxSize), 0, _height - 1);
    }

    public int GetZIndex(float z)
    {
        return Mathf.Clamp(Mathf.FloorToInt((z - _min.z) / BoxSize), 0, _depth - 1);
    }

    /// <summary>
    /// Unlike Points, this hands out a copy, so a caller can change it without touching the
    /// collection.
    /// </summary>
    public List<Vector3> GetAllPoints()
    {
        List<Vector3> copy = new List<Vector3>();
        copy.AddRange(_allPoints);
        return copy;
    }

    public override string ToString()
    {
        if (_boxes == null)
        {
            return "PointCollection(Empty)";
        }

        return $"PointCollection([{this._width},{this._height},{this._depth}], {_boxes.Length}, {Count})";
    }
}
