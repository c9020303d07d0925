/*
 * An abstract emitter base that forwards on/off and meta-state changes to the emitters linked to
 * it. Those emitters may link back, so a single call spreads across a network of emitters. A
 * per-emitter flag stops the spread at any emitter that is already forwarding, so cycles end
 * instead of recursing forever.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Obstacles.Lasers
{
    public abstract class BaseLaserEmitter : MonoBehaviour
    {
        [SerializeField] private float _laserDistance = 10.0f;

        private List<BaseLaserEmitter> _linkedEmitters = new List<BaseLaserEmitter>();

        private bool _settingLaserActive;

        protected BaseLaserEmitter() { }

        public void AddLinkedEmitter(BaseLaserEmitter emitter) {
            _linkedEmitters.Add(emitter);
        }
        
        /// <summary>
        /// Example: A links B and B links A. A sets its flag and calls B, B sets its flag and calls
        /// A, and A returns at once because its flag is set. The finally block clears the flag even
        /// if a callback throws. Null entries are skipped.
        /// </summary>
        private void ForEachLaser(System.Action<BaseLaserEmitter> forEach)
        {
            // Prevent recursion
            if (_settingLaserActive) return;

            _settingLaserActive = true;

            try
            {
                for (int i = 0; i < _linkedEmitters.Count; ++i)
                {
                    BaseLaserEmitter laserEmitter = _linkedEmitters[i];
                    if (laserEmitter == null) continue;

                    forEach.Invoke(laserEmitter);
                }
            }
            finally
            {
                _settingLaserActive = false;
            }
        }

        public virtual void SetLaserActive(bool beActive)
        {
            ForEachLaser(emitter => emitter.SetLaserActive(beActive));
        }

        /// <summary>
        /// Sets the meta state of the laser and of all linked emitters
        /// </summary>
        public virtual void SetMetaState(bool state)
        {
            ForEachLaser(emitter => emitter.SetMetaState(state));
        }

        /// <summary>
        /// Sets the laser emitter to use the smaller variant
        /// </summary>
        public virtual void SetUseSmallVariant(bool state)
        {}
    }
}
