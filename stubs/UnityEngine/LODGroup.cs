// Stand-in for UnityEngine.LODGroup: keeps whether level-of-detail switching is on; nothing is culled.
namespace UnityEngine
{
    public class LODGroup : Component
    {
        public bool enabled { get; set; } = true;
    }
}
