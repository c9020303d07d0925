using UnityEngine;

namespace Playful.Unity.Utility
{
    public static class MathUtility
    {
        public const float Epsilon = 0.0000001f; // A small value  to account for different architectures, also for usage in smaller units, e.g. millimeters

        public const float SmallFloat   = 0.001f; // Small amount for testing equivalence
        public const float MediumFloat  = 0.01f; // Medium amount for testing equivalence
        public const float LargeFloat   = 0.1f; // (Relatively) Large amount for testing equivalence

        /// <summary>
        /// Horizontal distance that ignores height, e.g. (0,5,0) to (3,0,4) gives 5.
        /// </summary>
        public static float GetXZDistance(Vector3 a, Vector3 b)
        {
            return Mathf.Sqrt((a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z));
        }

        public static Vector3 GetXZOffset(Vector3 from, Vector3 to)
        {
            return new Vector3(to.x - from.x, 0, to.z - from.z);
        }

        /// <summary>
        /// A smooth version of LookAt which does not rely on rigidbody physics
        /// </summary>
        /// <param name="target"></param>
        /// <param name="rotator"></param>
        /// <param name="angularVelocity"></param>
        /// <param name="smoothTime"></param>
        public static void SmoothDampRotate(Quaternion target, Transform rotator, ref float angularVelocity, float smoothTime)
        {
            float angle = Quaternion.Angle(rotator.rotation, target);

            // Skipping an angle of zero keeps the division below from dividing by zero.
            if (angle > 0.0f)
            {
                // Damps the remaining angle toward zero, then turns the new remaining angle into a
                // slerp fraction. E.g. if 40 degrees damps to 30, step is 1 - 30/40 = 0.25, which
                // leaves 30 degrees to go. angularVelocity must be kept by the caller between
                // calls for each rotator.
                float step = Mathf.SmoothDampAngle(angle, 0, ref angularVelocity, smoothTime);
                step = 1 - step / angle;

                rotator.rotation = Quaternion.Slerp(rotator.rotation, target, step);
            }
        }

        /// <summary>
        /// Given the start of a line on a ray is defined by the direction of that ray, returns the nearest point on that ray,
        /// ignoring the sign of the direction. That means the returned point can lie between the start and end values
        /// </summary>
        /// <param name="start">The start of the line segment</param>
        /// <param name="direction">The direction from the start of the line</param>
        /// <param name="point">The point to find the nearest on the line</param>
        /// <returns></returns>
        public static Vector3 GetNearestPointOnRay(Vector3 start, Vector3 direction, Vector3 point)
        {
            Vector3 startToPoint = point - start;
            Vector3 lineVec = direction;
            float lineLenSqr = Vector3.Dot(lineVec, lineVec);
            float dotProduct = Vector3.Dot(lineVec, startToPoint);

            // A zero direction has no line to project onto, so the start is returned.
            if (lineLenSqr != 0)
            {
                // t is not clamped and direction need not be normalized, so the result can lie
                // behind start or beyond start + direction.
                float t = dotProduct / lineLenSqr;

                return start + lineVec * t;
            }

            return start;
        }

        /// <summary>
        /// Given the line start properly, returns the nearest point on that line segment, within the line segment. That means the
        /// returned point will always lie between the start and end
        /// </summary>
        /// <param name="start">The start of the line segment</param>
        /// <param name="end">The end of the line segment</param>
        /// <param name="point">The point to find the nearest on the line</param>
        /// <returns></returns>
        public static Vector3 GetNearestPoint(Vector3 start, Vector3 end, Vector3 point)
        {
            Vector3 startToPoint = point - start;
            Vector3 lineVec = end - start;
            float lineLenSqr = Vector3.Dot(lineVec, lineVec);
            float dotProduct = Vector3.Dot(lineVec, startToPoint);

            if (lineLenSqr != 0)
            {
                // Clamping keeps the result on the segment. E.g. start (0,0,0), end (10,0,0) and
                // point (15,3,0) give t = 1.5, clamped to 1, so end is returned.
                float t = Mathf.Clamp01(dotProduct / lineLenSqr);

                return start + lineVec * t;
            }

            return start;
        }

        /// <summary>
        /// Given the line start properly, returns the ratio of the line the nearest point lies. The actual point can be found using
        /// start + lineVec * t where lineVec is (end - start)
        /// </summary>
        /// <param name="start">The start of the line segment</param>
        /// <param name="end">The end of the line segment</param>
        /// <param name="point">The point to find the nearest on the line</param>
        /// <returns></returns>
        public static float GetNearestPointRatio(Vector3 start, Vector3 end, Vector3 point)
        {
            Vector3 lineVec = end - start;
            Vector3 startToPoint = point - start;
            float lineLenSqr = Vector3.Dot(lineVec, lineVec);
            float dotProduct = Vector3.Dot(lineVec, startToPoint);

            // The ratio is not clamped: below 0 means before start, above 1 means past end. A
            // zero-length segment returns 0.
            if (lineLenSqr != 0)
                return dotProduct / lineLenSqr;

            return 0;
        }

        public static bool IsProjectedPointOutsideRay(Vector3 start, Vector3 end, Vector3 point)
        {
            Vector3 ab = end - start;
            Vector3 ap = point - start;
            Vector3 ba = start - end;
            Vector3 bp = point - end;

            // True when the projection falls before start or past end. A point that projects
            // exactly onto an endpoint counts as inside.
            return Vector3.Dot(ab, ap) < 0 || Vector3.Dot(ba, bp) < 0;
        }

        /// <summary>
        /// Compares the float values and returns true if they fall within the epsilon of each other.
        /// </summary>
        /// <param name="value1">The first value.</param>
        /// <param name="value2">The second value.</param>
        /// <param name="epsilon">The epsilon, this defines the maximum distance between the values that will still return true.</param>
        /// <returns>Whether or not the two values are approximately the same (defined by epsilon).</returns>
        public static bool Approximately(this float value1, float value2, float epsilon = Epsilon)
        {
            float delta = value1 - value2;

            // Inclusive, so a difference of exactly epsilon still counts as equal.
            return (delta >= -epsilon && delta <= epsilon);
        }

        public static bool Approximately(Vector3 value1, Vector3 value2, float epsilon = Epsilon)
        {
            // Checks each axis on its own rather than the distance, so each component may differ
            // by up to epsilon.
            return (Approximately(value1.x, value2.x, epsilon) && Approximately(value1.y, value2.y, epsilon) && Approximately(value1.z, value2.z, epsilon));
        }

        /// <summary>
        /// Returns true if the value is not 0, within epsilon of plus or minus
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNotZero(float value)
        {
            return (value < -Epsilon || value > Epsilon);
        }

        /// <summary>
        /// Returns true if the value is 0, within epsilon of plus or minus
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsZero(this float value)
        {
            return (value >= -Epsilon && value <= Epsilon);
        }

        public static bool IsZero(Vector2 vec)
        {
            return IsZero(vec.x) && IsZero(vec.y);
        }


        public enum SineLerpType
        {
            Linear, Sine, SineStart, SineStop
        }

        /// <summary>
        /// using normal sine curve (0 > PI) with bias lerp,(0 > 1).
        /// </summary>
        public static float SineCurve(float r)
        {
            // Shifts 0..1 to -0.5..0.5 so the sine runs from -1 to 1, then rescales it to 0..1: r
            // = 0 gives 0, 0.5 gives 0.5 and 1 gives 1, easing in and out.
            r = Mathf.Clamp01(r) - 0.5f;
            return (Mathf.Sin(r * Mathf.PI) + 1) * 0.5f;
        }

        /// <summary>
        /// using normal sine curve (0 > PI) with only first 1/4, (0 > 1).
        /// </summary>
        public static float SineStopCurve(float r)
        {
            r = Mathf.Clamp01(r);
            // Starts fast and eases out, e.g. r = 0.5 gives about 0.707.
            return Mathf.Sin(r * Mathf.PI * 0.5f);
        }

        /// <summary>
        /// using normal sine curve (0 > PI) with only last 1/4, (0 > 1).
        /// </summary>
        public static float SineStartCurve(float r)
        {
            r = Mathf.Clamp01(r);
            // Starts slowly and eases in, e.g. r = 0.5 gives about 0.293.
            return Mathf.Sin((r - 1) * Mathf.PI * 0.5f) + 1;
        }

        public static float SineLerpCurve(float r, SineLerpType type)
        {
            switch (type)
            {
                // Linear returns r unclamped, while the sine variants clamp it to 0..1.
                case SineLerpType.Linear: return r;
                case SineLerpType.Sine: return SineCurve(r);
                case SineLerpType.SineStart: return SineStartCurve(r);
                case SineLerpType.SineStop: return SineStopCurve(r);
                default: return r;
            }
        }
    }
}
