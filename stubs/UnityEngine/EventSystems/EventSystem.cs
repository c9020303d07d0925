// Stand-in for UnityEngine.EventSystems.EventSystem: keeps the selected object and sends OnDeselect/OnSelect
// to its handlers when the selection changes; the first selected object is selected when it starts.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        public GameObject firstSelectedGameObject { get; set; }

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_SelectionGuard || selected == m_CurrentSelected) return;
            m_SelectionGuard = true;
            var eventData = new BaseEventData(this);
            if (m_CurrentSelected != null)
                foreach (var h in m_CurrentSelected.GetComponents<IDeselectHandler>()) h.OnDeselect(eventData);
            m_CurrentSelected = selected;
            if (m_CurrentSelected != null)
                foreach (var h in m_CurrentSelected.GetComponents<ISelectHandler>()) h.OnSelect(eventData);
            m_SelectionGuard = false;
        }

        protected override void Start()
        {
            if (firstSelectedGameObject != null && m_CurrentSelected == null) SetSelectedGameObject(firstSelectedGameObject);
        }
    }
}
