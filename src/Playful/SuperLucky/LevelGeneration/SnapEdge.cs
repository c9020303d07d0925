using UnityEngine;

namespace Playful.SuperLucky.LevelGeneration
{
    /// <summary>
    /// A connector on a platform piece. Its transform faces out of the piece; a straight edge meets
    /// another edge face to face, while an arc edge can face anywhere within ArcDegrees around its
    /// forward (yaw only) and meets others on a circle of ArcRadius around its position.
    /// </summary>
    public class SnapEdge : MonoBehaviour
    {
        public enum Type
        {
            Straight,
            Arc
        }

        public Type SnapType = Type.Straight;
        public float ArcDegrees;
        public float ArcRadius;
        [Tooltip("The piece may be turned freely about this edge when it is snapped.")]
        public bool CanBeRotated;
        public bool CanBeEntrance = true;
        public bool CanBeExit = true;
        [Tooltip("Half size of the space the edge needs clear.")]
        public Vector3 CubeRadius;

        private float HalfArc { get { return SnapType == Type.Arc ? ArcDegrees * 0.5f : 0f; } }

        /// <summary>
        /// Yaw from one direction to another, both flattened onto the ground plane.
        /// </summary>
        private static float Yaw(Vector3 from, Vector3 to)
        {
            return Vector3.SignedAngle(Vector3.ProjectOnPlane(from, Vector3.up), Vector3.ProjectOnPlane(to, Vector3.up), Vector3.up);
        }

        /// <summary>
        /// A facing within the edge's arc, picked by t from 0 to 1 across the part of the arc that
        /// lies within arcConstraint degrees of forward (the whole arc when none of it does).
        /// </summary>
        public Quaternion GetRotation(float t, Vector3 forward, float arcConstraint)
        {
            float min = -HalfArc;
            float max = HalfArc;
            if (forward.sqrMagnitude > 0f)
            {
                float toForward = Yaw(transform.forward, forward);
                float lo = Mathf.Max(min, toForward - arcConstraint);
                float hi = Mathf.Min(max, toForward + arcConstraint);
                if (lo <= hi)
                {
                    min = lo;
                    max = hi;
                }
            }
            return Quaternion.AngleAxis(Mathf.Lerp(min, max, t), Vector3.up) * transform.rotation;
        }

        /// <summary>
        /// True when a direction reaches into this edge's arc widened by half the other edge's arc.
        /// </summary>
        public bool IsOtherArcWithinOurArc(Vector3 direction, float otherArcDegrees)
        {
            return Mathf.Abs(Yaw(transform.forward, direction)) <= HalfArc + otherArcDegrees * 0.5f;
        }

        /// <summary>
        /// The arc's centre, its two end facings and its radius (zero for a straight edge).
        /// </summary>
        public void CalculateArc(out Vector3 center, out Quaternion arcForward, out Quaternion arcBackward, out float radius)
        {
            center = transform.position;
            arcForward = Quaternion.AngleAxis(HalfArc, Vector3.up) * transform.rotation;
            arcBackward = Quaternion.AngleAxis(-HalfArc, Vector3.up) * transform.rotation;
            radius = SnapType == Type.Arc ? ArcRadius : 0f;
        }

        public Vector3 ConstrainDirection(Vector3 direction)
        {
            return ConstrainDirection(direction, Quaternion.identity);
        }

        /// <summary>
        /// The facing nearest to the direction that this edge can take once its piece is turned by
        /// relativeRotation.
        /// </summary>
        public Vector3 ConstrainDirection(Vector3 direction, Quaternion relativeRotation)
        {
            Vector3 facing = relativeRotation * transform.forward;
            float yaw = Mathf.Clamp(Yaw(facing, direction), -HalfArc, HalfArc);
            return Quaternion.AngleAxis(yaw, Vector3.up) * facing;
        }

        /// <summary>
        /// Edges join only edges of another piece.
        /// </summary>
        public bool CanSnapTo(SnapEdge other)
        {
            return other != null && other != this && other.transform.root != transform.root;
        }

        /// <summary>
        /// Moves and turns target so that its anchor, now at anchorPosition and anchorRotation,
        /// ends at position and rotation.
        /// </summary>
        public static void Snap(Transform target, Vector3 position, Quaternion rotation, Vector3 anchorPosition, Quaternion anchorRotation)
        {
            Quaternion turn = rotation * Quaternion.Inverse(anchorRotation);
            Vector3 offset = target.position - anchorPosition;
            target.rotation = turn * target.rotation;
            target.position = position + turn * offset;
        }
    }
}
