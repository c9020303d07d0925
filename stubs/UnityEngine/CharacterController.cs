// Stand-in for UnityEngine.CharacterController: a capsule the game moves; Move shifts the transform by the motion asked,
// with no collision solver (nothing is hit, so it never reports ground).
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] float m_SkinWidth = 0.08f;
        [SerializeField] float m_SlopeLimit = 45f;
        [SerializeField] float m_StepOffset = 0.3f;
        Vector3 _velocity;
        CollisionFlags _flags;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        public float height { get { return m_Height; } set { m_Height = value; } }

        public float skinWidth { get { return m_SkinWidth; } set { m_SkinWidth = value; } }

        public float slopeLimit { get { return m_SlopeLimit; } set { m_SlopeLimit = value; } }

        public float stepOffset { get { return m_StepOffset; } set { m_StepOffset = value; } }

        public bool detectCollisions { get; set; } = true;

        // The speed of the last Move.
        public Vector3 velocity { get { return _velocity; } }

        public CollisionFlags collisionFlags { get { return _flags; } }

        public bool isGrounded { get { return (_flags & CollisionFlags.Below) != 0; } }

        public override Bounds bounds
        {
            get { return WorldBounds(m_Center, new Vector3(m_Radius * 2f, Mathf.Max(m_Height, m_Radius * 2f), m_Radius * 2f)); }
        }

        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            _velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
            _flags = CollisionFlags.None;
            return _flags;
        }
    }
}
