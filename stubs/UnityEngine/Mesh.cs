// Stand-in for UnityEngine.Mesh: keeps vertices, triangles, colours and bounds (no GPU upload).
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Color32[] _colors32 = new Color32[0];
        int[] _triangles = new int[0];

        public Bounds bounds { get; set; }
        public int blendShapeCount { get; set; }
        public int vertexCount { get { return _vertices.Length; } }

        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); } }
        /// <summary>
        /// Any index array is kept here as given, with no check. Unity rejects an array whose
        /// length is not a multiple of three, or one that points past the vertex count, and logs an
        /// error instead.
        /// </summary>
        public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = value != null ? (int[])value.Clone() : new int[0]; } }
        public Color32[] colors32 { get { return (Color32[])_colors32.Clone(); } set { _colors32 = value != null ? (Color32[])value.Clone() : new Color32[0]; } }
        public Color[] colors
        {
            get { var c = new Color[_colors32.Length]; for (int i = 0; i < c.Length; i++) c[i] = _colors32[i]; return c; }
            set { _colors32 = new Color32[value != null ? value.Length : 0]; for (int i = 0; i < _colors32.Length; i++) _colors32[i] = value[i]; }
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void Clear() { _vertices = new Vector3[0]; _triangles = new int[0]; _colors32 = new Color32[0]; bounds = new Bounds(); }

        internal void CopyFrom(Mesh source)
        {
            _vertices = (Vector3[])source._vertices.Clone();
            _triangles = (int[])source._triangles.Clone();
            _colors32 = (Color32[])source._colors32.Clone();
            bounds = source.bounds;
            blendShapeCount = source.blendShapeCount;
        }
    }
}
