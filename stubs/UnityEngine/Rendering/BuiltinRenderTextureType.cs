// Stand-in for UnityEngine.Rendering.BuiltinRenderTextureType.
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Lists fewer targets than Unity.
    /// </summary>
    public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2, Depth = 3, DepthNormals = 4, ResolvedDepth = 5, GBuffer0 = 10 }
}
