// Stand-in for UnityEngine.MeshFilter: holds the mesh a MeshRenderer draws.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        Mesh _mesh;

        public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }

        // Like the engine, reading mesh gives this filter its own copy of a shared mesh once.
        bool _instanced;
        public Mesh mesh
        {
            get
            {
                if (!_instanced && _mesh != null) { var copy = new Mesh { name = _mesh.name + " Instance" }; copy.CopyFrom(_mesh); _mesh = copy; _instanced = true; }
                return _mesh;
            }
            set { _mesh = value; _instanced = true; }
        }
    }
}
