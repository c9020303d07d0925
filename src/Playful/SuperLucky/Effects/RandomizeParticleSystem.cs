/*
 * Gives the particle system on this object a random seed on Awake, so copies do not emit
 * identically, then restarts it only if it plays on awake.
 */
using UnityEngine;

namespace Playful.Superlucky.Effects
{
    public class RandomizeParticleSystem : MonoBehaviour
    {
        private void Awake()
        {
            ParticleSystem p = GetComponent<ParticleSystem>();
            if (p == null)
            {
                return;
            }
            // Stopped and cleared first because Unity only accepts a new seed on a stopped system.
            p.Stop();
            p.Clear();
            p.randomSeed = (uint)Random.Range(0, 10000);
            p.Simulate(0f, true, true);
            if (p.main.playOnAwake)
            {
                p.Play();
            }
        }
    }
}
