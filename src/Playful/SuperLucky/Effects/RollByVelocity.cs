/*
 * Each frame rotates the object about a horizontal axis across its movement, by an angle in
 * proportion to the distance moved, so it looks like rolling.
 */
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    public class RollByVelocity : MonoBehaviour
    {
        Vector3 _lastPos;

        [Tooltip("For accurate rolling spheres 1/diameter")]
        [SerializeField] private float _rollAmount = 1.0f;

        void Start()
        {
            _lastPos = transform.position;
        }

        void Update()
        {
            Vector3 currentPos = transform.position;

            Vector3 diff = _lastPos - currentPos;

            // With no movement the difference is zero and the rotation angle below is zero.
            Vector3 axis = Vector3.Cross(diff.normalized, Vector3.up);
            axis.Normalize();

            // E.g. moving 0.5 units with _rollAmount 1 turns 0.5 × 57.325 ≈ 28.7 degrees.
            transform.Rotate(axis, (diff.magnitude * _rollAmount) * 57.325f, Space.World);
            _lastPos = currentPos;
        }
    }
}
