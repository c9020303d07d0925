/*
 * Lights GhostLightReceiver objects within a radius that is normally _passiveLightRadius and jumps
 * to _blastRadius when the shared blast trigger fires. Every third frame, if the object moved or
 * the radius changed, it overlap-tests a sphere on two named layers and compares the receivers
 * found with the previous set. It then calls OnLightSourceEnter for newcomers and
 * OnLightSourceExit for those that left. After a blast, the radius holds for _visibilityDecayDelay
 * and then blends back to the passive value. A global light also drives lightning audio and a
 * flash Animator added to the sun light. Disabling the source sends an exit to every receiver lit
 * before.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.PostProcess;
using Playful.Unity.Audio;
using Playful.Unity.Events;
using Playful.Unity.Storage;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SuperLucky.Gameplay.Platforms {
    public class GhostLightSource : MonoBehaviour {
        private Animator _lightningAnimator;
        [SerializeField]
        private bool _isGlobalLight;
        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, false)]
        private string _listenForBlastTrigger;
        private float _lastBlastTime;
        [SerializeField]
        private float _passiveLightRadius = 1f;
        [SerializeField]
        private float _blastRadius = 7f;
        [SerializeField]
        private float _visibilityDecayDelay = 1f;
        [SerializeField]
        [Tooltip("Expanded radius will decrease by this amount every second")]
        private float _visibilityDecayRate = 5f;

        /// <summary>
        /// Bit mask covering the "DetailSmall" and "DoesNotCollideWithBurrow" layers, built in
        /// Start.
        /// </summary>
        private int _layerMask;
        private const float _physicsFrameMod = 3f;
        private float _thunderAudioParam = 1f;
        /// <summary>
        /// Both start at −1. After Start sets the radius, it differs from _lastQueriedRadius, so
        /// the first eligible frame always queries.
        /// </summary>
        private float _currentLightRadius = -1;
        private float _lastQueriedRadius = -1;
        public float CurrentLightRadius {
            get {
                return _currentLightRadius;
            }
        }
        /// <summary>
        /// Fixed buffer: each overlap query considers at most 50 colliders.
        /// </summary>
        private Collider[] _allocatedColliders = new Collider[50];
        private HashSet<GhostLightReceiver> _previousReceivers = new HashSet<GhostLightReceiver>();
        /// <summary>
        /// The previous set holds receivers lit by the last query; the current set is refilled on
        /// each query and then copied into the previous set.
        /// </summary>
        private HashSet<GhostLightReceiver> _currentReceivers = new HashSet<GhostLightReceiver>();

        public Transform CachedTransform {
            get; private set;
        }

        private void Start() {
            
            _layerMask = (1 << LayerMask.NameToLayer("DetailSmall")) | (1 << LayerMask.NameToLayer("DoesNotCollideWithBurrow"));
            CachedTransform = transform;
           SharedTrigger.Listen(this, OnBlast, _listenForBlastTrigger, 0.1f);
            if (_isGlobalLight) {
                PlayfulAudio.PostEvent("Lightning_Telegraph_LP_Play");
                PlayfulAudio.SetRTPC("RTPC_LightningPlatTelegraph", _thunderAudioParam);
                // The Animator is added to the sun light object, and the loaded controller
                // supplies the "Flash" trigger used in OnBlast.
                _lightningAnimator = SunLight.Instance.gameObject.AddComponent<Animator>();
                SunLight.Instance.gameObject.GetComponent<Animator>().runtimeAnimatorController = ResourceLoader.Load("LightningController") as RuntimeAnimatorController;                            
        }
            _currentLightRadius = _passiveLightRadius;
        }

        private void OnDisable() {
            _currentReceivers.Clear();
            foreach(var r in _previousReceivers) {
                if(r == null) {
                    continue;
                }
                // Every receiver lit before gets an exit call so it drops this source and can fade
                // out.
                r.OnLightSourceExit(this);
            }
            _previousReceivers.Clear();
        }

        private void OnBlast() {
            _lastBlastTime = Time.time;
            // The radius change alone makes Update re-query on the next eligible frame, even if
            // the source has not moved.
            _currentLightRadius = _blastRadius;

            if (_isGlobalLight) {
                _thunderAudioParam = 0f;
                PlayfulAudio.PostEvent("Lightning_Strike");
                PlayfulAudio.SetRTPC("RTPC_LightningPlatTelegraph", _thunderAudioParam);

                // The coroutine is stopped and restarted by name, so a new blast restarts the
                // audio recovery delay.
                StopCoroutine("FadeOutThunder");
                StartCoroutine("FadeOutThunder");

                _lightningAnimator.SetTrigger("Flash");
            }
        }

        private IEnumerator FadeOutThunder() {
            // Waits a tenth of the decay delay: with the default of 1, the audio parameter returns
            // to 1 after 0.1 seconds.
            yield return new WaitForSeconds(_visibilityDecayDelay * .1f);
            _thunderAudioParam = 1f;
            PlayfulAudio.SetRTPC("RTPC_LightningPlatTelegraph", _thunderAudioParam);
        }

        private void DecayBlastRadius() {
            float currTime = Time.time;
            if(currTime > _lastBlastTime + _visibilityDecayDelay) {
                // _visibilityDecayRate acts as the blend duration in seconds. With delay 1 and
                // rate 5, 3.5 s after a blast t = 2.5 / 5 = 0.5, so the radius is Lerp(7, 1, 0.5)
                // = 4. Lerp clamps t, so the radius stays at the passive value after that.
                float t = (currTime - (_lastBlastTime + _visibilityDecayDelay)) / _visibilityDecayRate;
                _currentLightRadius = Mathf.Lerp(_blastRadius, _passiveLightRadius, t);
            }
        }

        private void DetermineLightReceivers() {

            // QueryTriggerInteraction.Collide includes trigger colliders, so receivers whose
            // collider was switched to a trigger are still found.
            var numColliders = Physics.OverlapSphereNonAlloc(transform.position, _currentLightRadius, _allocatedColliders, _layerMask, QueryTriggerInteraction.Collide);

            _currentReceivers.Clear();

            for(int i = 0; i < numColliders; i++) {
                Collider collider = _allocatedColliders[i];
                // The receiver must sit on the same object as the hit collider; colliders without
                // one are skipped.
                GhostLightReceiver receiver = collider.GetComponent<GhostLightReceiver>();
                if(receiver == null) {
                    continue;
                }

                _currentReceivers.Add(receiver);
                // A successful Remove means the receiver was already lit. Whatever is left in
                // _previousReceivers after the loop was not hit and has exited.
                if (!_previousReceivers.Remove(receiver)) {
                    receiver.OnLightSourceEnter(this);
                }
            }

            //remaining receivers left inside _previousReceivers are no longer receiving light.
            foreach(var receiver in _previousReceivers) {
                if(receiver == null) {
                    continue;
                }
                receiver.OnLightSourceExit(this);
            }
            _previousReceivers.Clear();
            // The previous set becomes a copy of this query's results for the next comparison.
            _previousReceivers.UnionWith(_currentReceivers);
        }
        
        private void Update() {
            DecayBlastRadius();
            
            // Checks every third frame, and only if the transform moved or the radius changed, as
            // from a blast.
            if (((float)Time.frameCount % _physicsFrameMod == 0f) && (CachedTransform.hasChanged || _currentLightRadius != _lastQueriedRadius)) {

                // Counts the frame as queried whether or not the receiver set changed.
                DetermineLightReceivers();
                _lastQueriedRadius = _currentLightRadius;
                // Clearing hasChanged lets the next movement be detected. Any other code reading
                // this transform's flag also sees it cleared.
                CachedTransform.hasChanged = false;
            }
        }
    }

}
