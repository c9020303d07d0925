/*
 * Scales the emission of particle systems by the current graphics settings, using the values they
 * had when first seen as the base. Setup runs in Start and again on each ApplyQualitySettings call
 * until it succeeds. It finds the particle systems on this object, or on it and its children, and
 * records each one's starting rates and max particles. It can also turn on a soft-particle shader
 * keyword, and it registers each system with GameConfiguration. ApplyQualitySettings recomputes
 * every system from those records. OnDestroy unregisters the systems that still exist.
 */
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Debug;
using Playful.Unity.Utility;

using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    [DisallowMultipleComponent]
    public class ParticleEmissionScaler : MonoBehaviour
    {
        [SerializeField] private EmissionScaleType _emissionScaleMode;
        [SerializeField] private bool _applyToChildren = false;
        [SerializeField] private bool _enableSoftParticles;

        /// <summary>
        /// Holds one entry per particle system and stays null until setup finds a GameConfiguration
        /// and at least one system; once it is non-null, setup is treated as done.
        /// </summary>
        private ParticleSystemInfo[] _particleInfoList;

        private void Start()
        {
            SetupParticles();
        }

        /// <summary>
        /// Apply updated graphical qualit settings to the particle system.
        /// </summary>
        public void ApplyQualitySettings()
        {
            SetupParticles();

            if (_particleInfoList == null)
                return;

            for (int i = 0; i < _particleInfoList.Length; ++i)
            {
                // The scale multiplies the stored initial values, so repeated calls do not
                // compound.
                _particleInfoList[i].SetEmissionScale(_emissionScaleMode);
            }
        }

        private void SetupParticles()
        {
            // If GameConfiguration is not available yet, nothing is recorded, and a later
            // ApplyQualitySettings call tries again.
            if (_particleInfoList != null || GameConfiguration.Instance == null)
                return;

            ParticleSystem[] particleArray = null;
            if (_applyToChildren)
            {
                // GetComponentsInChildren also returns a ParticleSystem on this object itself.
                particleArray = GetComponentsInChildren<ParticleSystem>();
            }
            else
            {
                particleArray = GetComponents<ParticleSystem>();
            }

            // With no systems the list stays null, so later calls search again and
            // ApplyQualitySettings does nothing.
            if (particleArray.Length == 0)
                return;

            _particleInfoList = new ParticleSystemInfo[particleArray.Length];
            for (int i = 0; i < particleArray.Length; ++i)
            {
                ParticleSystem particleSys = particleArray[i];
                // Calling Initialize on the array element changes the stored struct in place, not
                // a copy.
                _particleInfoList[i].Initialize(particleSys);

                if (_enableSoftParticles)
                {
                    // The material returned by MaterialInstanceController gets the
                    // SOFT_PARTICLE_OVERRIDE keyword. If it returns null, the error is only logged
                    // and the system is still registered below.
                    Material particleMaterial = MaterialInstanceController.RequestFirstInstancedMaterial(this, particleSys);
                    if (particleMaterial != null)
                    {
                        particleMaterial.EnableKeyword("SOFT_PARTICLE_OVERRIDE");
                    }
                    else
                    {
                        DebugPlayful.LogError("Failed to set soft particle override on " + particleSys);
                    }
                }

                // Every system found is registered, with or without soft particles.
                GameConfiguration.Instance.RegisterParticle(particleSys);
            }
        }

        private void OnDestroy()
        {
            if (GameConfiguration.Instance != null && _particleInfoList != null)
            {
                for (int i = 0; i < _particleInfoList.Length; ++i)
                {
                    // Systems that have already been destroyed compare equal to null under Unity's
                    // rules and are skipped.
                    ParticleSystem particleSys = _particleInfoList[i].ParticleSystem;
                    if (particleSys == null)
                        continue;

                    GameConfiguration.Instance.UnregisterParticle(particleSys);
                }
            }
        }

        /// <summary>
        /// None leaves rates and max particles untouched, because SetEmissionScale has no case for
        /// it.
        /// </summary>
        private enum EmissionScaleType
        {
            None,
            EmissionRate,
            MaxParticleScale,
        }

        /// <summary>
        /// Snapshot of one system's values before any scaling, so scaling always starts from these
        /// originals.
        /// </summary>
        private struct ParticleSystemInfo
        {
            public ParticleSystem ParticleSystem;
            public float InitialRateOverTime;
            public float InitialRateOverDistance;
            public int InitialMaxParticles;

            /// <summary>
            /// A null system leaves the entry empty, and SetEmissionScale then skips it.
            /// </summary>
            public void Initialize(ParticleSystem particleSys)
            {
                if (particleSys == null)
                    return;

                ParticleSystem = particleSys;
                var emission = particleSys.emission;
                InitialRateOverTime = emission.rateOverTimeMultiplier;
                InitialRateOverDistance = emission.rateOverDistanceMultiplier;
                var mainModule = particleSys.main;
                InitialMaxParticles = mainModule.maxParticles;
            }

            /// <summary>
            /// The emission and main module structs write straight through to the particle system,
            /// so setting their properties here changes it without assigning the modules back.
            /// </summary>
            public void SetEmissionScale(EmissionScaleType scaleMode)
            {
                if (ParticleSystem == null)
                    return;

                var mainModule = ParticleSystem.main;
                var emission = ParticleSystem.emission;
                switch (scaleMode)
                {
                    case EmissionScaleType.EmissionRate:
                        float distanceScale = GraphicsSettings.Instance.GetEmissionRateOverDistance();
                        float timeScale = GraphicsSettings.Instance.GetEmissionRateOverTime();
                        emission.rateOverDistanceMultiplier = InitialRateOverDistance * distanceScale;
                        emission.rateOverTimeMultiplier = InitialRateOverTime * timeScale;
                        // Max particles scales by the larger of the two rate factors; with
                        // rates 0.5 and 0.25, max 100 becomes 50.
                        float calcMaxScale = Mathf.Max(distanceScale, timeScale);
                        // The cast truncates: a scale of 0.3 on 7 max particles gives 2.1, which
                        // becomes 2.
                        mainModule.maxParticles = (int)(InitialMaxParticles * calcMaxScale);
                        break;
                    case EmissionScaleType.MaxParticleScale:
                        // This mode changes only max particles, and the emission rates keep their
                        // current values.
                        mainModule.maxParticles = (int)(InitialMaxParticles * GraphicsSettings.Instance.GetMaxParticleScale());
                        break;
                }
            }
        }
    }
}
