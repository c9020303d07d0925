// Stand-in for UnityEngine.ParticleSystemStopAction.
namespace UnityEngine
{
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
}
