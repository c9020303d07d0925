/*
 * Adds a random tilt and shift to a piece's chosen transforms, but only when Wonkify is called
 * with the phase set on the component, so a piece can be made wonky before or after snapping.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// Gives a generated piece a random tilt and offset, before or after it is snapped in place.
    /// </summary>
    public class Wonkifier : MonoBehaviour
    {
        public enum WonkPhase
        {
            PrePlacement,
            PostPlacement
        }

        public WonkPhase Phase = WonkPhase.PostPlacement;
        [Tooltip("Transforms to make wonky; this transform when empty.")]
        public List<Transform> Targets = new List<Transform>();
        public Vector3 MaxEulerOffset;
        public Vector3 MaxPositionOffset;

        /// <summary>
        /// Each axis is drawn uniformly from minus to plus its range; an axis with a range of zero
        /// stays at zero.
        /// </summary>
        private static Vector3 RandomWithin(Vector3 range)
        {
            return new Vector3(Random.Range(-range.x, range.x), Random.Range(-range.y, range.y), Random.Range(-range.z, range.z));
        }

        public void Wonkify(WonkPhase phase)
        {
            if (phase != Phase)
            {
                return;
            }
            var targets = Targets.Count > 0 ? Targets : new List<Transform> { transform };
            foreach (var target in targets)
            {
                if (target == null)
                {
                    continue;
                }
                // Each call adds on top of the current local pose, so a second call in the
                // matching phase stacks further offsets. The rotation is multiplied on the right,
                // so the tilt turns about the target's own axes.
                target.localRotation *= Quaternion.Euler(RandomWithin(MaxEulerOffset));
                target.localPosition += RandomWithin(MaxPositionOffset);
            }
        }
    }
}
