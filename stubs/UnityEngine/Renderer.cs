// Stand-in for UnityEngine.Renderer: keeps its materials and settings; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool _enabled = true;
        Material[] _sharedMaterials = new Material[0];
        bool[] _instanced = new bool[0];
        MaterialPropertyBlock _block;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }
        public Transform probeAnchor { get; set; }
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
        /// <summary>
        /// Any int is kept here; Unity limits sortingOrder to -32768 through 32767.
        /// </summary>
        public int sortingOrder { get; set; }

        // No static batching is done.
        public bool isPartOfStaticBatch { get { return false; } }

        // Visible while it would be drawn: enabled on an active object.
        public bool isVisible { get { return _enabled && gameObject != null && gameObject.activeInHierarchy; } }

        public Matrix4x4 localToWorldMatrix { get { return transform.localToWorldMatrix; } }
        public Matrix4x4 worldToLocalMatrix { get { return transform.worldToLocalMatrix; } }

        // The mesh this renderer draws, if any; its bounds give the renderer's bounds.
        internal virtual Mesh DrawnMesh { get { var f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }

        public Bounds bounds
        {
            get
            {
                var mesh = DrawnMesh;
                Bounds local = mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
                Vector3 c = transform.TransformPoint(local.center), e = local.extents;
                var m = transform.localToWorldMatrix;
                Vector3 ax = m.MultiplyVector(new Vector3(e.x, 0f, 0f)), ay = m.MultiplyVector(new Vector3(0f, e.y, 0f)), az = m.MultiplyVector(new Vector3(0f, 0f, e.z));
                var size = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z)) * 2f;
                return new Bounds(c, size);
            }
        }

        public Material sharedMaterial
        {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set { if (_sharedMaterials.Length == 0) sharedMaterials = new[] { value }; else { _sharedMaterials[0] = value; _instanced[0] = false; } }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_sharedMaterials.Clone(); }
            set { _sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0]; _instanced = new bool[_sharedMaterials.Length]; }
        }

        // Reading material gives this renderer its own copy of the shared material, once.
        public Material material
        {
            get { return _sharedMaterials.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; if (_instanced.Length > 0) _instanced[0] = true; }
        }

        public Material[] materials
        {
            get { for (int i = 0; i < _sharedMaterials.Length; i++) Instance(i); return sharedMaterials; }
            set { sharedMaterials = value; for (int i = 0; i < _instanced.Length; i++) _instanced[i] = true; }
        }

        Material Instance(int i)
        {
            if (!_instanced[i] && _sharedMaterials[i] != null)
            {
                _sharedMaterials[i] = new Material(_sharedMaterials[i]) { name = _sharedMaterials[i].name + " (Instance)" };
                _instanced[i] = true;
            }
            return _sharedMaterials[i];
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { _block = properties != null ? new MaterialPropertyBlock(properties) : null; }

        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); if (_block != null) dest.CopyFrom(_block); }

        public bool HasPropertyBlock() { return _block != null && !_block.isEmpty; }
    }
}
