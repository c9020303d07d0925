// Stand-in for UnityEngine.MeshCollider: a shape made from a mesh.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
    }
}
