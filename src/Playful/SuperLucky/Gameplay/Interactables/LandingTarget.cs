/*
 * Maps a world point to the closest allowed landing point on this target. The shape lives in the
 * local space of ReferenceTransform, or of this transform if none is set: None gives a fixed
 * point, Box clamps each axis, and Sphere pulls the point inside an ellipsoid with LandingSize as
 * its radii.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Interactables
{
    public class LandingTarget : MonoBehaviour
    {
        public enum LandingShape { None, Sphere, Box }
        public Vector3 LandingOffset;
        public Vector3 LandingSize;

        [Tooltip("Shape of area to land in.")]
        public LandingShape Shape;
        public Transform ReferenceTransform;
        public bool IsValid = true;

        /// <summary>
        /// A zero divisor zeroes both the result and the matching distance component, so that axis
        /// adds nothing to the direction or to the clamp length.
        /// </summary>
        private static void DivideIfNotZero(ref float dividendAndResult, float divisor, ref float toZeroOut)
        {
            if (divisor != 0)
            {
                dividendAndResult = dividendAndResult / divisor;
            }
            else
            {
                dividendAndResult = 0;
                toZeroOut = 0;
            }
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        public Vector3 GetLandingPosition(Vector3 worldPoint)
        {
            var t = ReferenceTransform != null ? ReferenceTransform : transform;
            // A zero LandingSize falls back to the fixed offset point whatever the shape.
            if (Shape == LandingShape.None || LandingSize.sqrMagnitude <= 0)
            {
                return t.TransformPoint(LandingOffset);
            }

            Vector3 localPoint = t.InverseTransformPoint(worldPoint);
            if (Shape == LandingShape.Box)
            {
                // LandingSize is the full box size here, so each axis is clamped to the offset
                // plus or minus half of it.
                return t.TransformPoint(new Vector3(
                    Mathf.Clamp(localPoint.x,
                        LandingOffset.x - LandingSize.x * 0.5f,
                        LandingOffset.x + LandingSize.x * 0.5f),
                    Mathf.Clamp(localPoint.y,
                        LandingOffset.y - LandingSize.y * 0.5f,
                        LandingOffset.y + LandingSize.y * 0.5f),
                    Mathf.Clamp(localPoint.z,
                        LandingOffset.z - LandingSize.z * 0.5f,
                        LandingOffset.z + LandingSize.z * 0.5f)));
            }
            else if (Shape == LandingShape.Sphere)
            {
                // Divides by the radii, normalises and scales back to reach the ellipsoid surface
                // in the point's direction, then clamps to the point's own distance so inside
                // points stay put: with radii (2, 2, 2) a point at (4, 0, 0) becomes (2, 0, 0) and
                // one at (1, 0, 0) is unchanged. A zero radius flattens that axis onto the offset.
                Vector3 offsetDir = (localPoint - LandingOffset);
                Vector3 offsetDirOfOffsetX = offsetDir;
                DivideIfNotZero(ref offsetDirOfOffsetX.x, LandingSize.x, ref offsetDir.x);
                DivideIfNotZero(ref offsetDirOfOffsetX.y, LandingSize.y, ref offsetDir.y);
                DivideIfNotZero(ref offsetDirOfOffsetX.z, LandingSize.z, ref offsetDir.z);
                offsetDirOfOffsetX.Normalize();
                offsetDirOfOffsetX = Vector3.Scale(offsetDirOfOffsetX, LandingSize);
                localPoint = LandingOffset + Vector3.ClampMagnitude(offsetDirOfOffsetX, offsetDir.magnitude);
            }
            return t.TransformPoint(localPoint);
        }

        private void OnDrawGizmos()
        {
            if (Shape == LandingShape.None)
            {
                Gizmos.DrawSphere(transform.TransformPoint(LandingOffset), 0.5f);
            }
            else if (Shape == LandingShape.Sphere)
            {
                Gizmos.matrix = Matrix4x4.TRS(transform.TransformPoint(LandingOffset),
                    transform.rotation, Vector3.Scale(LandingSize, transform.lossyScale));
                Gizmos.DrawWireSphere(Vector3.zero, 1f);
                Gizmos.matrix = Matrix4x4.identity;
            }
            else if (Shape == LandingShape.Box)
            {
                // The gizmo matrix takes scale this time since LandingSize is not scaled by parent transform.
                Gizmos.matrix = transform.localToWorldMatrix;
                Gizmos.DrawWireCube(LandingOffset, LandingSize);
            }
        }
    }
}
