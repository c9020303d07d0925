// Stand-in for UnityEngine.UI.Selectable: a UI element that can be selected; keeps its target graphic and tints.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }

        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
    }
}
