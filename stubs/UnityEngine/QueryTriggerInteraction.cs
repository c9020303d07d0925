// Stand-in for UnityEngine.QueryTriggerInteraction: whether physics queries see trigger colliders.
namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }
}
