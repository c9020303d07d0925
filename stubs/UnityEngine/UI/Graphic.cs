// Stand-in for UnityEngine.UI.Graphic: the base of drawn UI elements; keeps colour and material, draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly Material s_DefaultMaterial = new Material((Shader)null) { name = "Default UI Material" };

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        // Without a material of its own a graphic uses the shared default one, as the engine's does.
        public virtual Material material { get { return m_Material != null ? m_Material : s_DefaultMaterial; } set { m_Material = value; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual void SetAllDirty() { SetVerticesDirty(); }

        public virtual void SetVerticesDirty() { }
    }
}
