/*
 * Keeps a list of transforms whose emitters are tied to one emitter. TryLink takes a given
 * emitter, or finds one in this object's children when given null, and adds the first emitter
 * found under each listed transform through AddLinkedEmitter, skipping null transforms and those
 * without an emitter. The list is also read by LaserEmitterSpawner, which spawns its own emitters
 * at these transforms.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserEmitterLinker : MonoBehaviour
    {
        [SerializeField]
        // linked emitters to fire
        private List<Transform> _transforms = new();

        public int LinkedTransformCount => _transforms.Count;
        public Transform GetLinkedTransform(int index) => _transforms[index];

        public void TryLink(BaseLaserEmitter myEmitter)
        {
            if (myEmitter == null)
            {
                // If no emitter is given or found, nothing is linked.
                myEmitter = GetComponentInChildren<BaseLaserEmitter>();
                if (myEmitter == null)
                    return;
            }

            for (int transformIndex = 0; transformIndex < _transforms.Count; ++transformIndex)
            {
                var hisTransform = _transforms[transformIndex];
                if (hisTransform == null)
                    continue;

                // GetComponentInChildren also checks the transform's own object.
                var emitter = hisTransform.GetComponentInChildren<BaseLaserEmitter>();
                if (emitter == null)
                    continue;

                myEmitter.AddLinkedEmitter(emitter);
            }
        }
    }
}
