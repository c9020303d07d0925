// Stand-in for UnityEngine.Collider: a collision shape; keeps its settings, there is no collision solver.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        [SerializeField] PhysicMaterial m_Material;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        public PhysicMaterial sharedMaterial { get { return m_Material; } set { m_Material = value; } }

        public PhysicMaterial material { get { return m_Material; } set { m_Material = value; } }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // The world-space box around the shape; a plain collider is a point at its transform.
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Max(b.min, Vector3.Min(b.max, position));
        }

        public Vector3 ClosestPoint(Vector3 position) { return ClosestPointOnBounds(position); }

        // The ray against this collider's bounds, as the stand-in's Physics casts test them.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Physics.Hit(this, ray.origin, 0f, ray.direction, maxDistance, out hitInfo);
        }

        // The box of a local center and size, moved into world space by the transform.
        internal Bounds WorldBounds(Vector3 localCenter, Vector3 localSize)
        {
            Vector3 c = transform.TransformPoint(localCenter);
            Vector3 e = localSize * 0.5f;
            var b = new Bounds(c, Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(localCenter + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }
}
