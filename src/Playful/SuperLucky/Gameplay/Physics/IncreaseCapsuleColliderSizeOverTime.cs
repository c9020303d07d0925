/*
 * Grows a CapsuleCollider's height and radius linearly toward target sizes. Start records the
 * starting size, and SetIncreaseValues turns the targets into per-second rates. Each frame, Update
 * adds rate times frame time and caps the result at the target.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Physics
{
    public class IncreaseCapsuleColliderSizeOverTime : MonoBehaviour
    {
        private CapsuleCollider _collider;

        private float _initialHeight;
        private float _initialRadius;

        private float _endHeight;
        private float _endRadius;

        private float _increaseHeightRatio;
        private float _increaseRadiusRatio;

        private float _timeToIncrease;

        private bool _wasSizeSet = false;

        private void Start()
        {
            _collider = GetComponent<CapsuleCollider>();
            _initialHeight = _collider.height;
            _initialRadius = _collider.radius;
        }

        /// <summary>
        /// Must be called after Start, because the rates are measured from the size Start recorded,
        /// and timeToIncrease must be non-zero. Example: growing height from 2 to 6 over 2 seconds
        /// gives 2 per second, about 0.033 per frame at 60 fps.
        /// </summary>
        public void SetIncreaseValues(float height, float radius, float timeToIncrease)
        {
            _endHeight =  height;
            _endRadius = radius;
            _timeToIncrease = timeToIncrease;

            _wasSizeSet = true;

            _increaseHeightRatio = (_endHeight - _initialHeight) / timeToIncrease;
            _increaseRadiusRatio = (_endRadius - _initialRadius) / timeToIncrease;
        }

        void Update()
        {
            if (!_wasSizeSet)
            {
                return;
            }

            _collider.radius += _increaseRadiusRatio * Time.deltaTime;
            _collider.height += _increaseHeightRatio * Time.deltaTime;

            // The caps bound only from above, so the targets are expected to be at least the
            // starting size.
            if (_collider.height > _endHeight)
            {
                _collider.height = _endHeight;
            }

            if (_collider.radius > _endRadius)
            {
                _collider.radius = _endRadius;
            }
        }
    }
}
