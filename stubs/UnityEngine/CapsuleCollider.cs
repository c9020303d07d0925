// Stand-in for UnityEngine.CapsuleCollider: a capsule of a local center, radius, height and axis (0 x, 1 y, 2 z).
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        public float height { get { return m_Height; } set { m_Height = value; } }

        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        public override Bounds bounds
        {
            get
            {
                Vector3 size = Vector3.one * (m_Radius * 2f);
                size[m_Direction] = Mathf.Max(m_Height, m_Radius * 2f);
                return WorldBounds(m_Center, size);
            }
        }
    }
}
