using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    /// <summary>
    /// Stretches a cylinder whose pivot is at its centre from _start to _end, easing its Z scale
    /// toward half the distance.
    /// </summary>
    public class LineRenderer3D : MonoBehaviour
    {
        /// <summary>
        /// Source transform of the laser
        /// </summary>
        [SerializeField] Transform _start;
        /// <summary>
        /// End transform of the laser. This should be where the hit target is
        /// </summary>
        [SerializeField] Transform _end;
        /// <summary>
        /// Control where the beam should start from
        /// </summary>
        [SerializeField] Vector3 _offset;
        /// <summary>
        /// Controls how fast to stretch the object to full 'length'
        /// </summary>
        [SerializeField, Tooltip("Controls how fast to stretch the object to full 'length'")] float _smoothTimeFactor = 10;

        /// <summary>
        /// Sets the start and end transforms of the line
        /// </summary>
        public void SetLineRendererPoints(Transform start, Transform end)
        {
            _start = start;
            _end = end;
        }

        void Update()
        {
            // nothing to do until both ends are set
            if (_start == null || _end == null) return;

            var dt = Time.deltaTime;

            // this receiving object's transofrms
            Transform thisLaserReceiver = this.transform;

            // grap the start and end in world space
            Vector3 startWorld = _start.position;
            Vector3 endWorld = _end.position;

            // take the world distance from start to end world, and create a normalized direction vector
            Vector3 disBetweenPosWorld = endWorld - startWorld;
            float magWorld = disBetweenPosWorld.magnitude;
            Vector3 directionWorld = disBetweenPosWorld;
            // When both ends coincide the direction stays zero, which avoids a division by zero.
            if (magWorld > 0) directionWorld /= magWorld; // save some computation

            // take half the magnitude because the pivot of the cylinder is in the middle
            var finalLen = magWorld / 2;

            // this is a valid transform on _thisLaserReceiver.localScale
            var smoothLength = Mathf.SmoothStep(thisLaserReceiver.localScale.z, finalLen, dt * _smoothTimeFactor);
            // endPos is in world space, need to pull back the target pos by _directionWorld as owner moves around.
            thisLaserReceiver.position = endWorld - directionWorld * smoothLength + _offset;

            // sets the rotation of the cylinder so the forward direction is correct
            thisLaserReceiver.rotation = Quaternion.LookRotation(directionWorld);

            // update cylinder localscale
            thisLaserReceiver.localScale = new Vector3(thisLaserReceiver.localScale.x, thisLaserReceiver.localScale.y, smoothLength);
        }
    }
}
