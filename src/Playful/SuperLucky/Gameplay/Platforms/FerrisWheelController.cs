/*
 * Spins this object about its local forward axis and carries a list of platforms with it. Each
 * platform keeps a fixed offset in the wheel's local space, while its orientation follows
 * PlatformRotationReference when one is set. Start records the wheel's initial local rotation and
 * registers the start and stop shared triggers. It can also instantiate SpawnedPlatformCount
 * copies of a prefab evenly around a circle of SpawnRadius, then calls PositionOn once per
 * platform to capture its offsets. Afterwards, Simulate advances the angle while IsRunning and
 * calls PositionOn every step to move the platforms. The triggers toggle IsRunning and play their
 * effect only when the state actually changes.
 */
using System.Collections.Generic;
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Platforms
{
    public class FerrisWheelController : LT.Platform
    {
        [Tooltip("Receiving this trigger sets IsRunning to true.")]
        [SharedTrigger(VisualLinkType.Trigger, false)]
        public string StartTrigger;
        
        [Tooltip("Receiving this trigger sets IsRunning to false.")]
        [SharedTrigger(VisualLinkType.Trigger, false)]
        public string StopTrigger;

        [Tooltip("The effect to play when we receive the StartTrigger we're not running.")]
        public string StartEffect;

        [Tooltip("The effect to play when we receive the StopTrigger and we're ")]
        public string StopEffect;
        
        [Tooltip("If specified, platforms will use this as their rotation around the wheel. If not specified, the platforms will use the look forward of the ferris wheel as their base rotation.")]
        public Transform PlatformRotationReference;
        
        [Tooltip("Prefab for platforms to spawn around the wheel.")]
        public GameObject SpawnedPlatformPrefab;
        
        [Tooltip("How many instances of the SpawnedPlatformPrefab to spawn around the wheel.")]
        public int SpawnedPlatformCount;

        [Tooltip("Whether or not we should be applying our rotation speed.")]
        public bool IsRunning = true;
        
        [Tooltip("Rotation per second on our forward axis while IsRunning is true.")]
        public float RotationSpeed = 45.0f;
        
        [Tooltip("Instances of objects to move around as if they're attached to the wheel.")]
        public List<FerrisWheelPlatformInfo> Platforms = new List<FerrisWheelPlatformInfo>();
        
        [Tooltip("Radius for spawning SpawnedPlatormPrefab")]
        public float SpawnRadius = 4.0f;

        /// <summary>
        /// Accumulated spin in degrees, kept roughly within 0 to 360.
        /// </summary>
        private float _currentRotation;
        /// <summary>
        /// Captured before base.Start so the spin is applied on top of the authored orientation
        /// instead of replacing it.
        /// </summary>
        private Quaternion _initialLocalRotation;
        
        [System.Serializable]
        public class FerrisWheelPlatformInfo
        {
            public Transform ToMove;

            public bool IsInitialized { get; private set; }
            private Vector3 _initialLocalPosition;
            private Quaternion _initialLocalRotation;

            /// <summary>
            /// The first call with valid transforms only records offsets: ToMove's position in
            /// other's local space and its rotation relative to desiredRotation. Later calls
            /// rebuild the world pose from those offsets, so position follows other while
            /// orientation follows desiredRotation. Start makes this first call before any spin is
            /// applied.
            /// </summary>
            public void PositionOn(Transform other, Quaternion desiredRotation)
            {
                if (other == null || ToMove == null)
                {
                    return;
                }
                
                if (IsInitialized)
                {
                    ToMove.position = other.TransformPoint(_initialLocalPosition);
                    ToMove.rotation = desiredRotation * _initialLocalRotation;
                }
                else
                {
                    IsInitialized = true;
                    
                    _initialLocalPosition = other.InverseTransformPoint(ToMove.position);
                    // Chosen so that desiredRotation * _initialLocalRotation equals the current
                    // rotation, meaning an unchanged desiredRotation leaves the platform exactly
                    // as placed.
                    _initialLocalRotation = Quaternion.Inverse(desiredRotation) * ToMove.rotation;
                }
            }
        }

        private void OnStartTrigger()
        {
            // A repeated start trigger is ignored, so the effect does not replay.
            if (IsRunning)
            {
                return;
            }

            IsRunning = true;
            EffectUtil.PlayEffect(this, StartEffect);
        }

        private void OnStopTrigger()
        {
            if (!IsRunning)
            {
                return;
            }

            IsRunning = false;
            EffectUtil.PlayEffect(this, StopEffect);
        }

        protected override void Start()
        {
            _initialLocalRotation = transform.localRotation;
            base.Start();
            
            SharedTrigger.Listen(this, OnStartTrigger, StartTrigger);
            SharedTrigger.Listen(this, OnStopTrigger, StopTrigger);

            // Without a reference transform, LookRotation of the wheel's forward gives an
            // orientation facing that axis with world up as up.
            Quaternion initialPlatformRotation = PlatformRotationReference != null ? PlatformRotationReference.rotation : Quaternion.LookRotation(transform.forward);

            if (SpawnedPlatformPrefab != null)
            {
                for (int i = 0; i < SpawnedPlatformCount; ++i)
                {
                    // Equal segmented positions around the center point of the wheel...
                    float angle = (float)i / SpawnedPlatformCount * 360.0f;
                    // Vector3.up is turned about local forward by the angle, then by the wheel's
                    // rotation, then scaled by SpawnRadius. For an unrotated wheel at angle 90,
                    // the offset is (−SpawnRadius, 0, 0).
                    Vector3 pos = transform.position + transform.rotation * Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up * SpawnRadius;
                    GameObject instance = Instantiate(SpawnedPlatformPrefab, pos, initialPlatformRotation);
                    this.Platforms.Add(new FerrisWheelPlatformInfo()
                    {
                        ToMove = instance.transform
                    });
                }
            }

            // Covers both platforms assigned in the inspector and the spawned ones. Null entries
            // are skipped.
            for (int i = 0; i < Platforms.Count; ++i)
            {
                var platform = Platforms[i];
                if (platform == null)
                {
                    continue;
                }
                
                platform.PositionOn(transform, initialPlatformRotation);
            }
        }

        protected override void Simulate(float deltaTime)
        {
            if (IsRunning == false)
            {
                return;
            }
            
            _currentRotation += RotationSpeed * deltaTime;
            // Wraps once per step, which keeps the angle in range while each step's change stays
            // under 360 degrees; the else branch handles negative speeds.
            if (_currentRotation > 360.0f)
            {
                _currentRotation -= 360.0f;
            }
            else if (_currentRotation < 0.0f)
            {
                _currentRotation += 360.0f;
            }

            // Rebuilt from the stored initial rotation each step, so rotation error does not
            // accumulate.
            transform.localRotation = _initialLocalRotation * Quaternion.AngleAxis(_currentRotation, Vector3.forward);

            // Without a reference, platforms take the wheel's current rotation, including the
            // spin, as their orientation base.
            Quaternion platformRot = PlatformRotationReference != null ? PlatformRotationReference.rotation : transform.rotation;

            for (int i = 0; i < Platforms.Count; ++i)
            {
                var platform = Platforms[i];
                if (platform == null)
                {
                    continue;
                }

                platform.PositionOn(transform, platformRot);
            }

        }

        private void OnDrawGizmos()
        {
            // The wire circle matches SpawnRadius and is turned 90 degrees about x relative to the
            // wheel's rotation.
            HelperFunctions.DrawGizmoWireCircle(transform.position, SpawnRadius, transform.rotation * Quaternion.AngleAxis(90.0f, Vector3.right));
            
            VisualLinkManager.DrawInputTrigger(StartTrigger, this);
            VisualLinkManager.DrawInputTrigger(StopTrigger, this);
        }

    }
}
