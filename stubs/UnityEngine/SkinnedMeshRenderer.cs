// Stand-in for UnityEngine.SkinnedMeshRenderer: keeps its mesh, bones and blend shape weights.
using System.Collections.Generic;

namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        Dictionary<int, float> _weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }

        internal override Mesh DrawnMesh { get { return sharedMesh; } }

        public void SetBlendShapeWeight(int index, float value) { _weights[index] = value; }

        public float GetBlendShapeWeight(int index) { return _weights.TryGetValue(index, out float w) ? w : 0f; }

        // No skinning: the baked mesh is a copy of the shared mesh in its bind pose.
        public void BakeMesh(Mesh mesh) { if (sharedMesh != null) mesh.CopyFrom(sharedMesh); }
    }
}
