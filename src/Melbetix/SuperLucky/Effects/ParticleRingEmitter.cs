/*
 * Emits particles from evenly spaced points on a circle of _ringLocalRadius in this object's local
 * XZ plane. Before each single emission it moves the target particle system to that point. Start
 * shuffles the point order once. Update keeps a fractional emission budget and walks the shuffled
 * order, wrapping around. BurstEmit emits once at every point in ring order.
 */
using System;

using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    public class ParticleRingEmitter : MonoBehaviour
    {
        [SerializeField] private ParticleSystem _particles;
        [SerializeField] private int _pointsAroundRing = 16;
        [SerializeField] private float _emissionRate = 10f;
        [SerializeField] private float _ringLocalRadius = 1f;

        private int[] _emissionOrder;
        private float _toEmit;
        private int _currentIndex = -1;

        // Start is called before the first frame update
        void Start()
        {
            // Builds the numbers 0 to _pointsAroundRing-1, then swaps each entry with a random
            // one, so every point still appears exactly once.
            _emissionOrder = new int[_pointsAroundRing];

            for (int i = 0; i < _emissionOrder.Length; i++)
                _emissionOrder[i] = i;

            for(int i = 0; i < _emissionOrder.Length; i++)
            {
                var temp = _emissionOrder[i];
                var swapIndex = UnityEngine.Random.Range(0, _emissionOrder.Length);
                _emissionOrder[i] = _emissionOrder[swapIndex];
                _emissionOrder[swapIndex] = temp;
            }

        }

        void OnEnable()
        {
            // Clears any leftover fraction, so re-enabling does not release a burst.
            _toEmit = 0;
        }

        void EmitAtIndex(int index)
        {

            // Point index 4 of 16 gives angle 4/16·2π = π/2, i.e. local (0, 0, radius).
            float angle = (float)index / (float)_emissionOrder.Length * Mathf.PI * 2;
            var emitPos = new Vector3(Mathf.Cos(angle) * _ringLocalRadius, 0f, Mathf.Sin(angle) * _ringLocalRadius);
            // The particle system's own transform is moved, so it stays at the last emitted point
            // afterwards.
            _particles.transform.position = transform.TransformPoint(emitPos);

            _particles.Emit(1);
        }

        // Update is called once per frame
        void Update()
        {
            if (_particles == null)
            {
                return;
            }

            // _emissionRate counts whole rings per second: with 16 points, rate 10 and deltaTime
            // 0.02 the budget grows by 3.2, three particles go out, and 0.2 carries over to the
            // next frame.
            _toEmit += _emissionRate * _emissionOrder.Length * Time.deltaTime;

            while (_toEmit >= 1f)
            {
                _toEmit -= 1f;

                // _currentIndex starts at -1, so the first emission uses the first entry of the
                // shuffled order.
                _currentIndex = (_currentIndex + 1) % (_emissionOrder.Length);
                EmitAtIndex(_emissionOrder[_currentIndex]);
            }
        }

        public void BurstEmit()
        {
            for (int i = 0; i < _emissionOrder.Length; i++)
                EmitAtIndex(i);
        }
    }
}
