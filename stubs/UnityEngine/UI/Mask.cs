// Stand-in for UnityEngine.UI.Mask: clips its children to its RectTransform; keeps its settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Mask : UIBehaviour
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public bool showMaskGraphic { get; set; } = true;

        public Graphic graphic { get { return GetComponent<Graphic>(); } }
    }
}
