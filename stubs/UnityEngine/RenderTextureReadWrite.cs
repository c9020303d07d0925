// Stand-in for UnityEngine.RenderTextureReadWrite.
namespace UnityEngine
{
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
}
