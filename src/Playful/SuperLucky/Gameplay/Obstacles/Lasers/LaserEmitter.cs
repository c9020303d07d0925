/*
 * Runs a laser obstacle through four states (Hidden, Extending, Extended, Hiding). Update grows or
 * shrinks _currentLength at _lengthChangeSpeed, and in every state except Hidden it casts a ray
 * that far along the transform's forward each frame. DoRaycastUpdate places hit effects and, only
 * once Extended, sends the damage event; SetVisualPositions then scales the beam and warning
 * visuals to the ray. SetLaserActive requests transitions, and OnStateChange runs on each real
 * state change to pin the length and play the activation or deactivation effect. Pooled hit
 * effects are handed out per frame between BeginHitEffects and EndHitEffects.
 */
using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Extensions;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Utilities;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserEmitter : BaseLaserEmitter
    {
        /// <summary>
        /// States normally cycle Hidden, Extending, Extended, Hiding, Hidden; SetLaserActive can
        /// also turn Extending straight into Hiding and Hiding back into Extending.
        /// </summary>
        public enum LaserState
        {
            Hidden,
            Extending,
            Extended,
            Hiding,
        }

        /// <summary>
        /// Limits how many pooled hit effects one frame can hand out across the front and back
        /// passes; once reached, GetOrCreateHitEffect returns null.
        /// </summary>
        private const int MaxEntryAndExitEmissions = 6;

        [SerializeField]
        private LayerMask _layerMask;

        /// <summary>
        /// When false, both raycast helpers use Physics.AllLayers and _layerMask is ignored.
        /// </summary>
        [SerializeField]
        private bool _useLayerMask;

        /// <summary>
        /// When true, the ray passes through colliders and can hit several targets; when false, it
        /// stops at the first hit and the beam is shortened to it.
        /// </summary>
        [SerializeField]
        private bool _rayCastAll;

        [SerializeField]
        [Tooltip("Used with Raycast All to filter the hit results that should actually receive damage events.")]
        private LayerMask _damageableTargetMask;

        [Header("Ray")]
        [SerializeField]
        private float _rayDistance = 30.0f;

        [SerializeField]
        private float _lengthChangeSpeed = 60.0f;

        /// <summary>
        /// If Extending starts while the beam is shorter than this, the warning timer is reset so
        /// the warning hold plays again.
        /// </summary>
        [SerializeField]
        private float _warningLength = 4.0f;

        /// <summary>
        /// Extending cannot become Extended until this many seconds of warning have passed, even at
        /// full length, and until then SetVisualPositions shows the warning visual instead of the
        /// ray.
        /// </summary>
        [SerializeField]
        private float _warningLengthHoldDuration = 0.5f;

        [SerializeField]
        private float _zScale = 0.5f;

        [SerializeField]
        private float _warningRadius = 0.1f;

        [SerializeField]
        private float _activeRadius = 1.0f;

        [Header("Effects")]
        [SerializeField]
        private GameObject _hitParticle;

        [SerializeField]
        private GameObject _emitParticle;

        [SerializeField]
        private GameObject _rayVisual;

        [SerializeField]
        private GameObject _warningVisual;

        /// <summary>
        /// Filled in Start; SetVisualPositions writes the _Ramp float on every entry each frame.
        /// </summary>
        private Material[] rayMaterials;
        private Material[] warningMaterials;

        [SerializeField]
        private EffectData _activationEffect;

        [SerializeField]
        private EffectData _deactivationEffect;

        [SerializeField]
        private bool _startActive;

        [SerializeField]
        private GameObject _shadowGameObject;

        public LaserState State { get; private set; } = LaserState.Hidden;

        public float LaserDistance => _rayDistance;

        public bool IsLaserActive { get; private set; } = false;

        private DamageInteractionEvent _damageInteraction;
        /// <summary>
        /// Grown by GetOrCreateHitEffect and never shrunk until OnDestroy destroys every instance.
        /// </summary>
        private List<GameObject> _hitParticleInstances = new();

        /// <summary>
        /// RaycastNonAlloc fills at most these five slots, so further hits along the ray get no
        /// effect or damage.
        /// </summary>
        private readonly RaycastHit[] _cachedHits = new RaycastHit[5];

        /// <summary>
        /// Kept between 0 and _rayDistance by Update and OnStateChange.
        /// </summary>
        private float _currentLength;
        private float _currentWarnTime;
        /// <summary>
        /// Cursor into _hitParticleInstances for the current frame's pass.
        /// </summary>
        private int _currentHitIndex;

        private void BeginHitEffects()
        {
            // Starts a frame's pass, so instances are reused from index 0 onward.
            _currentHitIndex = 0;
        }

        private void EndHitEffects()
        {
            // Disables every pooled instance past those handed out since BeginHitEffects; with a
            // pool of 4 and 2 used this frame, indices 2 and 3 are turned off.
            for (int homeIndex = _currentHitIndex; homeIndex < _hitParticleInstances.Count; ++homeIndex)
            {
                GameObject instance = _hitParticleInstances[homeIndex];
                if (instance == null)
                    continue;
                instance.SetActive(false);
            }
        }

        private GameObject GetOrCreateHitEffect()
        {
            if (_hitParticle == null)
                return null;
            if (_currentHitIndex >= MaxEntryAndExitEmissions)
                return null;

            // Existing instances are reused before any new one is instantiated.
            if (_currentHitIndex < _hitParticleInstances.Count)
                return _hitParticleInstances[_currentHitIndex++];

            var newParticleGameObject = Object.Instantiate(_hitParticle);
            _hitParticleInstances.Add(newParticleGameObject);
            _currentHitIndex++;
            return newParticleGameObject;
        }

        private void OnDisable()
        {
            // With the cursor at 0, EndHitEffects disables every pooled instance.
            BeginHitEffects();
            EndHitEffects();
        }

        private void OnDestroy()
        {
            for (int hitParticleIndex = 0; hitParticleIndex < _hitParticleInstances.Count; ++hitParticleIndex)
            {
                GameObject instance = _hitParticleInstances[hitParticleIndex];
                if (instance != null)
                    Object.Destroy(instance);
            }

            _hitParticleInstances.Clear();
        }

        private void SetLaserState(LaserState state)
        {
            // The guard keeps OnStateChange, and its effects, to real state changes.
            if (State != state)
            {
                State = state;
                OnStateChange();
            }
        }

        public override void SetLaserActive(bool beActive)
        {
            base.SetLaserActive(beActive);

            if (beActive)
            {
                // Activation restarts growth from the current length only from Hidden or Hiding;
                // deactivation starts shrinking only from Extending or Extended, so repeated calls
                // change nothing.
                if (State == LaserState.Hidden || State == LaserState.Hiding)
                {
                    SetLaserState(LaserState.Extending);
                }
            }
            else
            {
                if (State == LaserState.Extended || State == LaserState.Extending)
                {
                    SetLaserState(LaserState.Hiding);
                }
            }

            // The shadow follows the requested flag at once, not the beam's gradual state.
            if (_shadowGameObject != null)
                _shadowGameObject.SetActive(beActive);
        }

        private Vector3 GetOrigin()
        {
            return transform.position;
        }

        private Vector3 GetForward()
        {
            return transform.forward;
        }

        /// <summary>
        /// playEffects is false only from Start, so the initial Hidden setup runs without playing
        /// the deactivation effect.
        /// </summary>
        private void OnStateChange(bool playEffects = true)
        {
            if (State == LaserState.Extending)
            {
                // Reactivated while still long (say at 20 with a warning length of 4), the timer
                // keeps its old value, so a warning hold already completed is not repeated.
                if (_currentLength < _warningLength)
                    _currentWarnTime = 0;
                if (playEffects)
                    _activationEffect.DoEffects(GetOrigin(), Quaternion.LookRotation(GetForward()));
            }
            else if (State == LaserState.Extended)
            {
                // Extended pins the beam at full length.
                _currentLength = _rayDistance;
            }
            else if (State == LaserState.Hidden)
            {
                // Hidden pins the length at 0 even if Hiding overshot below it.
                _currentLength = 0;
                if (playEffects)
                {
                    if (_deactivationEffect != null)
                        _deactivationEffect.DoEffects(GetOrigin(), Quaternion.LookRotation(GetForward()));
                }
                HideHitParticle();
            }

            // SetVisualPositions may later swap this for the warning visual while the warning hold
            // lasts.
            if (_rayVisual != null)
                _rayVisual.SetActive(State != LaserState.Hidden);
        }

        private void ShowHitParticle(Vector3 position)
        {
            if (_hitParticle != null)
            {
                // Moves and enables the object referenced by _hitParticle itself, separate from
                // the pooled instances.
                _hitParticle.SetActive(true);
                _hitParticle.transform.position = position;
            }

            if (_emitParticle != null)
                _emitParticle.SetActive(true);
        }

        private void HideHitParticle()
        {
            if (_hitParticle != null)
                _hitParticle.SetActive(false);

            if (_emitParticle != null)
                _emitParticle.SetActive(false);
        }

        private bool DoRaycast(Vector3 start, Vector3 end, out RaycastHit hit)
        {
            // Both helpers share this mask choice; trigger colliders are ignored by both casts.
            int layerMask = _useLayerMask ? _layerMask.value : UnityEngine.Physics.AllLayers;
            // Distance is the segment length, so the ray covers exactly start to end.
            return UnityEngine.Physics.Raycast(start, end - start, out hit, (end - start).magnitude, layerMask, QueryTriggerInteraction.Ignore);
        }

        private int DoRaycastAll(Vector3 start, Vector3 end, RaycastHit[] hits)
        {
            int layerMask = _useLayerMask ? _layerMask.value : UnityEngine.Physics.AllLayers;
            // Returns how many of the buffer's slots were filled this call.
            int hitCount = UnityEngine.Physics.RaycastNonAlloc(start, end - start, hits, (end - start).magnitude, layerMask, QueryTriggerInteraction.Ignore);
            return hitCount;
        }

        private void SetVisualPositions(Vector3 start, Vector3 end)
        {
            if (_rayVisual != null)
            {
                // Inverse of the world length of one local unit along the parent's forward; a
                // parent scaled 2 gives 0.5, so a 10-unit ray gets a local z scale of 5.
                float localScaleToWorldDistance = 1.0f / (_rayVisual.transform.parent.TransformPoint(Vector3.forward) - _rayVisual.transform.parent.position).magnitude;
                var diff = end - start;
                var scale = Vector3.one;

                // Slightly confusing: Whereas the scale should be based off the world-point, due to an error in shader graph
                // the scaling by distance should be related to the parent object reference with _rayVisual.transform.parent
                // being used. If it was set off _rayVisual.transform directly, that wouldn't be scaled to world space, and 
                // we would end up with visual disatnces being linked to local distances.

                // if we are now warning, show the warning cone, that visualizes the full firing distance of the laser
                if (_currentWarnTime < _warningLengthHoldDuration)
                {
                    // While the warning hold runs, only the warning visual is shown.
                    _rayVisual.SetActive(false);
                    _warningVisual.SetActive(true);
                }
                else
                {
                    _rayVisual.SetActive(true);
                    _warningVisual.SetActive(false);
                }

                scale.x = scale.y = 1.0f;
                // Both visuals share the same length along local z; x and y stay at 1.
                scale.z = diff.magnitude * localScaleToWorldDistance;
                _rayVisual.transform.localScale = scale;
                _warningVisual.transform.localScale = scale;

                // Fraction of full length, e.g. 15 of 30 gives a ramp of 0.5.
                float ramp = _currentLength / _rayDistance;
                if (rayMaterials != null)
                {
                    for (int i = 0; i < rayMaterials.Length; ++i)
                        rayMaterials[i].SetFloat("_Ramp", ramp);
                }

                if (warningMaterials != null)
                {
                    for (int i = 0; i < warningMaterials.Length; ++i)
                        warningMaterials[i].SetFloat("_Ramp", ramp);
                }
            }
        }

        private void DoRaycastUpdate(Vector3 start, Vector3 end)
        {
            // Multi-hit path: entry effects on each front hit, exit effects from a reverse cast,
            // damage filtered by _damageableTargetMask.
            if (_rayCastAll)
            {
                BeginHitEffects();

                int hitCount = DoRaycastAll(start, end, _cachedHits);
                if (hitCount > 0)
                {
                    // Only a fully extended beam places pooled effects and deals damage; while
                    // growing or shrinking, just the single hit particle is shown.
                    if (State == LaserState.Extended)
                    {
                        var forward = GetForward();
                        var backwards = Quaternion.LookRotation(-forward);
                        // Hit from front collider
                        for (int index = 0; index < hitCount; ++index)
                        {
                            var hit = _cachedHits[index];
                            var hitParticleInstance = GetOrCreateHitEffect();
                            if (hitParticleInstance != null)
                            {
                                hitParticleInstance.gameObject.SetActive(true);
                                hitParticleInstance.transform.SetPositionAndRotation(hit.point, backwards);
                            }

                            // Hits with neither a rigidbody nor a collider get an effect but no
                            // damage check.
                            if (hit.rigidbody == null && hit.collider == null)
                                continue;

                            // Uses the rigidbody's object layer when present, otherwise the
                            // collider's, tested against _damageableTargetMask.
                            var layer = hit.rigidbody != null ? hit.rigidbody.gameObject.layer : hit.collider.gameObject.layer;
                            if ((1 << layer & (int)_damageableTargetMask) != 0)
                                _cachedHits[index].rigidbody.SendEvent(_damageInteraction);
                        }

                        // Hit from back collider
                        float distanceFromStart = (end - start).magnitude - _cachedHits[0].distance;
                        // Reusing _cachedHits overwrites the front results, so the front loop must
                        // finish before this cast.
                        hitCount = DoRaycastAll(end, start, _cachedHits);
                        forward = -forward;
                        backwards = Quaternion.LookRotation(-forward);
                        for (int index = 0; index < hitCount; ++index)
                        {
                            var hit = _cachedHits[index];
                            // The loop stops at the first reverse hit farther than
                            // distanceFromStart.
                            if (hit.distance > distanceFromStart)
                                break;

                            var hitParticleInstance = GetOrCreateHitEffect();
                            // Stops once the pool cap is reached.
                            if (hitParticleInstance == null)
                                break;

                            hitParticleInstance.gameObject.SetActive(true);
                            hitParticleInstance.transform.SetPositionAndRotation(hit.point, backwards);
                        }

                        // The single hit particle sits at the far end of the full beam.
                        ShowHitParticle(end);
                    }
                    else
                        ShowHitParticle(_cachedHits[0].point + (_cachedHits[0].normal + GetForward()) * 0.5f);
                    SetVisualPositions(start, end);
                }
                else
                {
                    ShowHitParticle(end);
                    SetVisualPositions(start, end);
                }

                // Turns off pooled effects not used this frame.
                EndHitEffects();
            }
            else
            {
                // Single-hit path: the beam stops at the first non-trigger collider.
                if (DoRaycast(start, end, out var lastHit))
                {
                    ShowHitParticle(lastHit.point);
                    if (State == LaserState.Extended)
                    {
                        Rigidbody body = lastHit.rigidbody;
                        // Only hits with a non-kinematic rigidbody receive the damage event, and
                        // only while Extended.
                        if (body != null && !body.isKinematic)
                        {
                            body.transform.SendEvent(_damageInteraction);
                        }
                    }
                    // The visuals end at the hit point instead of the full ray end.
                    SetVisualPositions(start, lastHit.point);
                }
                else
                {
                    ShowHitParticle(end);
                    SetVisualPositions(start, end);
                }
            }
        }

        private void Start()
        {
            // One damage event is built here and reused for every hit.
            _damageInteraction = new DamageInteractionEvent(this, DamageType.Default, 1, DeathType.Damage, default, default, default, NPCElement.EnemyType.Unknown);
            if (_startActive)
                SetLaserActive(true);

            // If _startActive did not start extending, this applies the Hidden setup (length 0,
            // particles and ray visual off) without the deactivation effect.
            if (State == LaserState.Hidden)
                OnStateChange(false);

            // Both visuals must be assigned by now, as their transforms are read here without a
            // null check.
            rayMaterials = MaterialInstanceController.RequestInstancedMaterials(this, _rayVisual.transform);
            warningMaterials = MaterialInstanceController.RequestInstancedMaterials(this, _warningVisual.transform);
        }

        private void Update()
        {
            // Update Length
            if (State == LaserState.Extending)
            {
                // With speed 60 and a distance of 30, full length is reached after 0.5 s, but
                // Extended waits until the warning timer also reaches the hold duration.
                _currentLength += _lengthChangeSpeed * Time.deltaTime;
                if (_currentWarnTime < _warningLengthHoldDuration)
                {
                    _currentWarnTime += Time.deltaTime;
                }

                if (_currentLength >= _rayDistance)
                {
                    _currentLength = _rayDistance;
                    if (_currentWarnTime >= _warningLengthHoldDuration)
                    {
                        SetLaserState(LaserState.Extended);
                    }
                }
            }
            else if (State == LaserState.Hiding)
            {
                // Shrinks at the same speed as growth; OnStateChange then sets the length to
                // exactly 0.
                _currentLength -= _lengthChangeSpeed * Time.deltaTime;
                if (_currentLength <= 0)
                {
                    SetLaserState(LaserState.Hidden);
                }
            }

            // The ray only reaches as far as the beam has currently grown.
            if (State != LaserState.Hidden)
            {
                var origin = GetOrigin();
                var forward = GetForward();
                DoRaycastUpdate(origin, origin + forward * _currentLength);
            }
        }
    }
}
