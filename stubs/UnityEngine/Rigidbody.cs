// Stand-in for UnityEngine.Rigidbody: keeps its velocity and settings; forces change the velocity, MovePosition and
// MoveRotation move the transform. There is no solver: nothing integrates, collides or falls by itself.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_Drag;
        [SerializeField] float m_AngularDrag = 0.05f;
        [SerializeField] bool m_UseGravity = true;
        [SerializeField] bool m_IsKinematic;
        [SerializeField] RigidbodyConstraints m_Constraints;
        Vector3 _velocity;
        Vector3 _angularVelocity;
        Vector3 _centerOfMass;

        public Vector3 velocity { get { return _velocity; } set { _velocity = value; } }

        public Vector3 angularVelocity { get { return _angularVelocity; } set { _angularVelocity = value; } }

        public float mass { get { return m_Mass; } set { m_Mass = value; } }

        public float drag { get { return m_Drag; } set { m_Drag = value; } }

        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }

        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }

        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

        public RigidbodyConstraints constraints { get { return m_Constraints; } set { m_Constraints = value; } }

        public Vector3 centerOfMass { get { return _centerOfMass; } set { _centerOfMass = value; } }

        public bool detectCollisions { get; set; } = true;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void MovePosition(Vector3 position) { transform.position = position; }

        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        // The change of velocity a force makes over one fixed step (Force, Acceleration) or at once (Impulse, VelocityChange).
        public void AddForce(Vector3 force, ForceMode mode)
        {
            // Velocity changes at once here; Unity applies added force at the next physics step,
            // leaving velocity unchanged until then.
            if (m_IsKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: _velocity += force * (Time.fixedDeltaTime / m_Mass); break;
                case ForceMode.Acceleration: _velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: _velocity += force / m_Mass; break;
                default: _velocity += force; break;
            }
        }

        /// <summary>
        /// The position is ignored, so no torque arises; Unity also spins the body by the force's
        /// offset from its centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { AddForce(force, mode); }

        // Pushes away from the explosion with a force falling off to nothing at the radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 away = transform.position - explosionPosition;
            float distance = away.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            // Unity instead lowers the explosion centre by upwardsModifier and pushes at a point,
            // which can also spin the body.
            Vector3 dir = (away.normalized + Vector3.up * upwardsModifier).normalized;
            AddForce(dir * (explosionForce * falloff), mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: _angularVelocity += torque * (Time.fixedDeltaTime / m_Mass); break;
                case ForceMode.Acceleration: _angularVelocity += torque * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: _angularVelocity += torque / m_Mass; break;
                default: _angularVelocity += torque; break;
            }
        }

        public void WakeUp() { }

        public void Sleep() { }
    }
}
