// Stand-in for Cinemachine.Utility.UnityQuaternionExtensions: quaternion helpers.
using UnityEngine;

namespace Cinemachine.Utility
{
    public static class UnityQuaternionExtensions
    {
        // The quaternion scaled to unit length; a zero quaternion gives the identity.
        public static Quaternion Normalized(this Quaternion q)
        {
            float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m > 1e-7f ? new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m) : Quaternion.identity;
        }
    }
}
