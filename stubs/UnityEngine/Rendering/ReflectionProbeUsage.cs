// Stand-in for UnityEngine.Rendering.ReflectionProbeUsage.
namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}
