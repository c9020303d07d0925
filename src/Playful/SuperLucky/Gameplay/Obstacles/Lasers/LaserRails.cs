/*
 * Slides _toMove along the line from _startX to _endX in LateUpdate, using the local x position of
 * _lerpReference as the fraction, and forwards laser on/off requests to its spawner.
 * Selected-object gizmos draw the rail and a forward ray at each end.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserRails : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The localPosition.x value of this transform is used as the positionLerp between _startX and _endX")]
        private Transform _lerpReference;

        [SerializeField]
        private Transform _startX;

        [SerializeField]
        private Transform _endX;

        [SerializeField]
        private Transform _toMove;

        [SerializeField]
        private LaserEmitterSpawner _spawner; // controlled rail lasers.

        public void SetLasersActive(bool state)
        {
            if (_spawner != null)
                _spawner.SetLaserActive(state);
        }

        private void LateUpdate()
        {
            // _toMove is not checked here and must be assigned.
            if (_lerpReference == null || _startX == null || _endX == null)
                return;

            // Vector3.Lerp clamps the fraction to 0..1, so x 0.25 places the object a quarter of
            // the way and x 1.5 pins it at the end.
            float lerpSpeed = _lerpReference.localPosition.x;
            _toMove.position = Vector3.Lerp(_startX.position, _endX.position, lerpSpeed);
        }

        private void OnDrawGizmosSelected()
        {
            // Both end rays use this object's forward, not the end transforms' own.
            if (_startX != null)
                Gizmos.DrawRay(_startX.position, transform.forward);

            if (_endX != null)
            {
                if (_startX != null)
                    Gizmos.DrawLine(_startX.position, _endX.position);

                Gizmos.DrawRay(_endX.position, transform.forward);
            }
        }
    }
}
