// Stand-in for TextMeshPro's TextContainer: the box a world-space text is laid out in.
using UnityEngine;

namespace TMPro
{
    public class TextContainer : MonoBehaviour
    {
        [SerializeField] float m_width = 20f;
        [SerializeField] float m_height = 5f;

        public float width { get { return m_width; } set { m_width = value; } }

        public float height { get { return m_height; } set { m_height = value; } }
    }
}
