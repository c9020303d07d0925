using UnityEngine;

namespace Playful.SuperLucky.NPCs
{
    /// <summary>
    /// Probes the ground under a point ahead of an NPC; finding none within reach means the NPC is
    /// close to an edge, and the ground position falls back to the NPC's own.
    /// </summary>
    public class EdgeDetector : MonoBehaviour
    {
        public float ProbeHeight = 1f;
        public float ProbeDepth = 2f;

        public bool IsCloseToEdge { get; private set; }
        public Vector3 GroundPosition { get; private set; }
        public Vector3 GroundNormal { get; private set; } = Vector3.up;

        public void Evaluate(Vector3 point)
        {
            RaycastHit hit;
            if (UnityEngine.Physics.Raycast(point + Vector3.up * ProbeHeight, Vector3.down, out hit, ProbeHeight + ProbeDepth, UnityEngine.Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                IsCloseToEdge = false;
                GroundPosition = hit.point;
                GroundNormal = hit.normal;
            }
            else
            {
                IsCloseToEdge = true;
                GroundPosition = transform.position;
                GroundNormal = Vector3.up;
            }
        }
    }
}
