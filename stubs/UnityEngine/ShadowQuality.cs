// Stand-in for UnityEngine.ShadowQuality: which shadows are drawn.
namespace UnityEngine
{
    public enum ShadowQuality
    {
        Disable,
        HardOnly,
        All
    }
}
