// Stand-in for UnityEngine.BoxCollider: a box shape of a local center and size.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        public override Bounds bounds { get { return WorldBounds(m_Center, m_Size); } }
    }
}
