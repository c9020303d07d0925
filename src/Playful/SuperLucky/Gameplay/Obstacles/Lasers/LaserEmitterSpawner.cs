/*
 * Builds the emitters for a set of locations in Awake and switches them together. Each non-null
 * location gets an instance of _laserEmitterPrefab with a zeroed local pose; a LaserEmitterLinker
 * there adds further instances at its linked transforms, tied to the main one, and a
 * LaserEmitterProxy there receives the main emitter. Public methods switch the main emitters all
 * at once, staggered over _laserActivationDuration, or one by one from bit masks. OnDrawGizmos
 * previews each ray in the editor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserEmitterSpawner : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("How long it takes to activate the full list during a SetLasersActive call.")]
        private float _laserActivationDuration;

        [SerializeField]
        private BaseLaserEmitter _laserEmitterPrefab;

        [SerializeField]
        private List<Transform> _emitterLocations = new();

        /// <summary>
        /// Holds main emitters only, so a mask bit index matches location order after null
        /// locations are skipped.
        /// </summary>
        private List<BaseLaserEmitter> _emitters = new();

        public int EmitterCount => _emitters.Count;
        public BaseLaserEmitter GetEmitter(int index) => _emitters[index];

        private IEnumerator SetLasersActiveRoutine(bool state)
        {
            // Spacing between switches, e.g. 1.0 s over 4 emitters gives 0.25 s.
            float activationRate = _laserActivationDuration / _emitters.Count;
            float activationBegin = Time.time;
            for (int i = 0; i < _emitters.Count; ++i)
            {
                _emitters[i].SetLaserActive(state);
                // Each wait targets an absolute time from activationBegin, so frame delays do not
                // accumulate; emitter i switches about i times the spacing after the start.
                yield return new WaitForSeconds(activationBegin + (i + 1) * activationRate - Time.time);
            }
        }

        public void SetLaserActive(bool state)
        {
            // A zero or negative duration switches every main emitter in the same frame.
            if (_laserActivationDuration > 0)
            {
                StartCoroutine(SetLasersActiveRoutine(state));
            }
            else
            {
                for (int emitterIndex = 0; emitterIndex < _emitters.Count; ++emitterIndex)
                {
                    var emitter = _emitters[emitterIndex];
                    emitter.SetLaserActive(state);
                }
            }
        }

        public void SetLaserMask(int mask)
        {
            for (int emitterIndex = 0; emitterIndex < _emitters.Count; ++emitterIndex)
            {
                var emitter = _emitters[emitterIndex];
                // Bit i drives emitter i; a mask of 5 (binary 101) turns emitters 0 and 2 on and 1
                // off.
                emitter.SetLaserActive((mask & (1 << emitterIndex)) != 0);
            }
        }

        public void SetMetaMask(int mask)
        {
            for (int emitterIndex = 0; emitterIndex < _emitters.Count; ++emitterIndex)
            {
                var emitter = _emitters[emitterIndex];
                emitter.SetMetaState((mask & (1 << emitterIndex)) != 0);
            }
        }

        public void ActivateLasers()
        {
            SetLaserActive(true);
        }

        public void DeactivateLasers()
        {
            SetLaserActive(false);
        }

        private void Awake()
        {
            // Without a prefab no emitters exist, and every method acts on an empty list.
            if (_laserEmitterPrefab == null)
                return;

            for (int emitterLocationIndex = 0; emitterLocationIndex < _emitterLocations.Count; ++emitterLocationIndex)
            {
                var emitterLocation = _emitterLocations[emitterLocationIndex];
                if (emitterLocation == null)
                    continue;

                var myEmitter = Instantiate(_laserEmitterPrefab, emitterLocation);
                myEmitter.transform.localPosition = Vector3.zero;
                myEmitter.transform.localRotation = Quaternion.identity;
                _emitters.Add(myEmitter);

                var linker = emitterLocation.GetComponent<LaserEmitterLinker>();
                if (linker != null)
                {
                    // Every linked emitter is added to the main emitter of this location.
                    var iterator = myEmitter;
                    for (int linkedTransformIndex = 0; linkedTransformIndex < linker.LinkedTransformCount; ++linkedTransformIndex)
                    {
                        var linkedLocation = linker.GetLinkedTransform(linkedTransformIndex);
                        if (linkedLocation == null)
                            continue;

                        // Linked emitters are not added to _emitters, so masks and the staggered
                        // switch reach them only through the main emitter.
                        var linkedEmitter = Instantiate(_laserEmitterPrefab, linkedLocation);
                        linkedEmitter.transform.localPosition = Vector3.zero;
                        linkedEmitter.transform.localRotation = Quaternion.identity;
                        iterator.AddLinkedEmitter(linkedEmitter);
                    }
                }

                // The proxy is looked up on the main location and given the main emitter.
                var proxy = emitterLocation.GetComponent<LaserEmitterProxy>();
                if (proxy != null)
                {
                    proxy.SetEmitter(myEmitter);
                }
            }
        }

        private void OnDrawGizmos()
        {
            if (_laserEmitterPrefab == null)
                return;

            // Used when the prefab is not a LaserEmitter.
            float distance = 10.0f;
            var castedEmitter = (_laserEmitterPrefab as LaserEmitter);
            if (castedEmitter != null)
                distance = castedEmitter.LaserDistance;

            for (int emitterLocationIndex = 0; emitterLocationIndex < _emitterLocations.Count; ++emitterLocationIndex)
            {
                var emitterLocation = _emitterLocations[emitterLocationIndex];
                if (emitterLocation == null)
                    continue;

                var emitterProxy = emitterLocation.GetComponent<LaserEmitterProxy>();
                // Grey means hidden, yellow visible but inactive, cyan active with meta state, red
                // active otherwise; red is also used without animation controls.
                if (emitterProxy != null && emitterProxy.UseAnimationControls)
                {
                    Color color;
                    if (emitterProxy.BeVisible)
                    {
                        if (emitterProxy.BeActive)
                            color = emitterProxy.MetaState ? Color.cyan : Color.red;
                        else
                            color = Color.yellow;
                    }
                    else
                        color = Color.grey;


                    Gizmos.color = color;
                }
                else
                    Gizmos.color = Color.red;

                Gizmos.DrawRay(emitterLocation.position, emitterLocation.forward * distance);

                var linker = emitterLocation.GetComponent<LaserEmitterLinker>();
                if (linker != null)
                {
                    // Linked rays are always drawn yellow.
                    Gizmos.color = Color.yellow;
                    for (int linkedTransformIndex = 0; linkedTransformIndex < linker.LinkedTransformCount; ++linkedTransformIndex)
                    {
                        emitterLocation = linker.GetLinkedTransform(linkedTransformIndex);
                        if (emitterLocation == null)
                            continue;

                        Gizmos.DrawRay(emitterLocation.position, emitterLocation.forward * distance);
                    }
                }
            }
        }
    }
}
