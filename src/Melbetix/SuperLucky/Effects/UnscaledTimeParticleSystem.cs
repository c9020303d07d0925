using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    /// <summary>
    /// A simple hack for creating particle effects on a timescale near zero (aka, for hitstop).
    /// Attach to a particle system object and it will update in real time instead of scaled.
    /// </summary>
    public class UnscaledTimeParticleSystem : MonoBehaviour
    {
        private ParticleSystem _particleSystem;
        private float _delta;

        private void Start()
        {
            _particleSystem = GetComponent<ParticleSystem>();
            if (_particleSystem == null)
            {
                Destroy(this);
            }
        }

        private void Update()
        {
            // Running the particle system at a near zero time (what we'd set for hitstop) results in it almost completely stopping.
            // In this scenario, we need to run the particle system in real time for it to work. 
            _delta = Time.timeScale < 0.01f ? Time.unscaledDeltaTime : Time.deltaTime;
            // The particle system is stepped by hand each frame. This assumes it is not also
            // playing on its own, which would advance it twice.
            _particleSystem.Simulate(_delta, withChildren: true, restart: false);
        }
    }
}
