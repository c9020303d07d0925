// Stand-in for UnityEngine.SphereCollider: a sphere shape of a local center and radius.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        public override Bounds bounds { get { return WorldBounds(m_Center, Vector3.one * (m_Radius * 2f)); } }
    }
}
