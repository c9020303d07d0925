/*
 * Orbits this object around FollowSphere's centre, on the plane at right angles to the chosen
 * axis, turning Speed degrees per second of fixed time. The first FixedUpdate that finds a sphere
 * calls Initialize, which fixes the axis, puts the object on the circle at the sphere's radius and
 * turns it to PositionOnCircle degrees. Callers can run Initialize themselves with a time offset
 * to start further along. Without a FollowSphere the object does not move.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.ProjectileSystem
{
    public class ProjectileMoverCircular : MonoBehaviour
    {
        public SphereCollider FollowSphere = null;
        [Tooltip("Defines position on the circle in degress (0-360)")]
        public float PositionOnCircle = 0f;        
        [Tooltip("Defines how fast this object should traverse the circumference of the circle in units per second")]
        public float Speed = 1.0f;

        public enum RotationAxis
        {
            WorldUp,
            WorldRight,
            WorldForward,
            LocalUp,
            LocalRight,
            LocalForward,
        }

        public RotationAxis RotateAroundAxis = RotationAxis.WorldUp;
        Vector3 _rotateAround;
        bool _initialized = false;

        /// <summary>
        /// The 0 to 360 clamp runs only when the value is edited in the inspector, so values set
        /// from code are not clamped.
        /// </summary>
        void OnValidate()
        {
            PositionOnCircle = Mathf.Clamp(PositionOnCircle, 0.0f, 360.0f);
        }

        /// <summary>
        /// Local axes are read from the transform once, at this call; the later RotateAround calls
        /// turn the transform, but the orbit axis stays where it was first read.
        /// </summary>
        public void Initialize(float deltaTimeOffset = 0.0f)
        {
            switch (RotateAroundAxis)
            {
                case RotationAxis.WorldUp:
                    _rotateAround = Vector3.up;
                    break;
                case RotationAxis.WorldRight:
                    _rotateAround = Vector3.right;
                    break;
                case RotationAxis.WorldForward:
                    _rotateAround = Vector3.forward;
                    break;
                case RotationAxis.LocalUp:
                    _rotateAround = transform.up;
                    break;
                case RotationAxis.LocalRight:
                    _rotateAround = transform.right;
                    break;
                case RotationAxis.LocalForward:
                    _rotateAround = transform.forward;
                    break;
                default:
                    break;
            }

            // The object starts on the circle at radius distance, towards the sphere's top where the
            // axis allows it, and is then rotated to its angle on the circle.
            Vector3 startDir = Vector3.ProjectOnPlane(Vector3.up, _rotateAround);
            // When the axis is parallel to world up, as with WorldUp, the projection is zero, so
            // the start direction falls back to world forward projected onto the plane.
            if (startDir.sqrMagnitude < Vector3.kEpsilon)
                startDir = Vector3.ProjectOnPlane(Vector3.forward, _rotateAround);
            // FollowSphere.radius is the collider's own radius value, without the transform's
            // scale.
            transform.position = FollowSphere.transform.position + (startDir.normalized * FollowSphere.radius);

            transform.RotateAround(FollowSphere.transform.position, _rotateAround, PositionOnCircle);

            // A positive offset moves the object Speed * deltaTimeOffset degrees further along, so
            // Speed 90 with an offset of 0.5 adds 45 degrees.
            if (deltaTimeOffset > 0.0f)
                transform.RotateAround(FollowSphere.transform.position, _rotateAround, Speed * deltaTimeOffset);

            _initialized = true;
        }

        void FixedUpdate()
        {
            if (FollowSphere == null)
                return;

            if(!_initialized)
            {
                Initialize();
            }

            // The angle passed to RotateAround is in degrees, so Speed 90 makes a full turn every
            // 4 seconds.
            transform.RotateAround(FollowSphere.transform.position, _rotateAround, Speed * Time.deltaTime);
        }
    }
}
