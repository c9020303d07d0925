/*
 * Adds a Perlin-noise push to the velocity of every live particle in the ParticleSystem on the
 * same object. It runs each LateUpdate, also in edit mode, and can be switched off for all
 * instances through a static flag. Each frame it copies the live particles into a reused buffer,
 * changes their velocities, and writes the same count back.
 */
using Playful.SuperLucky.Global;
using Playful.Unity.Debug;
using Playful.Unity.Utility;
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
   [ExecuteInEditMode]
   [AddComponentMenu("Particle Extras/Particle Noise")]
   public class ParticleNoise : MonoBehaviour
   {
       /// <summary>
       /// _frequency sets the noise scale (times 0.3), _power scales the velocity added, and
       /// _turbulence sets how fast the noise field drifts over time.
       /// </summary>
       [SerializeField] public float _frequency;
       [SerializeField] public float _power;
       [SerializeField] public float _turbulence;
       private Vector3 _particlePosition = new Vector3(0f, 0f, 0f);
       private ParticleSystem _particleSystem;
       private ParticleSystem.Particle[] _particles;
       private float _noiseX;
       private float _noiseY;
       private float _noiseZ;

        /// <summary>
        /// Global switch shared by every instance; while it is true, LateUpdate returns before
        /// touching any particles.
        /// </summary>
        public static bool DisableAllParticleNoise = false;

       private void InitializeIfNeeded()
       {
           if (_particleSystem == null)
           {
               _particleSystem = GetComponent<ParticleSystem>();
           }

            // The buffer is reallocated only when maxParticles grows beyond its length, so it is
            // never smaller than the number GetParticles can return.
            if (_particles == null || _particles.Length < _particleSystem.maxParticles)
            {
                _particles = new ParticleSystem.Particle[_particleSystem.maxParticles];
            }
        }

        void LateUpdate()
        {
            if(DisableAllParticleNoise)
            {
                return;
            }

            InitializeIfNeeded();

            // GetParticles is allocation free because we reuse the _particles buffer between updates
            int numberOfParticlesAlive = _particleSystem.GetParticles(_particles);

            // Change only the particles that are alive
            for (int i = 0; i < numberOfParticlesAlive; i++)
            {
                _particlePosition = _particles[i].position;
                // The drift grows with Time.fixedTime and moves the sample point along x, y and z
                // at ratios 1, 1.3 and 0.7, so the noise pattern shifts over time instead of
                // staying fixed in space.
                var drift = Time.fixedTime * _turbulence;
                var freq = _frequency * 0.3f;
                _particlePosition.x += drift;
                _particlePosition.y += drift * 1.3f;
                _particlePosition.z += drift * 0.7f;
                // Each axis samples noise from the other two coordinates. PerlinNoise gives
                // roughly 0–1, and *6-3 maps that to about -3..3, so the push can go either way
                // along each axis.
                _noiseX = Mathf.PerlinNoise(_particlePosition.y * freq, _particlePosition.z * freq) * 6f-3f;
                _noiseY = Mathf.PerlinNoise(_particlePosition.x * freq, _particlePosition.z * freq) * 6f-3f;
                _noiseZ = Mathf.PerlinNoise(_particlePosition.x * freq, _particlePosition.y * freq) * 6f-3f;
                // The push is added to the existing velocity.
                _particles[i].velocity += new Vector3(_noiseX * _power, _noiseY * _power, _noiseZ * _power);
            }

            // Apply the particle changes to the particle system
            _particleSystem.SetParticles(_particles, numberOfParticlesAlive);
        }
    }
}
