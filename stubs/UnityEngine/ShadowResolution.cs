// Stand-in for UnityEngine.ShadowResolution: the size of the shadow maps.
namespace UnityEngine
{
    public enum ShadowResolution
    {
        Low,
        Medium,
        High,
        VeryHigh
    }
}
