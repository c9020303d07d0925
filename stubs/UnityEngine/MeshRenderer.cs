// Stand-in for UnityEngine.MeshRenderer: draws the mesh of its MeshFilter (nothing is drawn here).
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
    }
}
