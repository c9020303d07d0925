// Stand-in for UnityEngine.EventSystems.EventSystem: keeps the selected object and sends OnDeselect/OnSelect
// to its handlers when the selection changes; its input module processes every frame.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        public static EventSystem current { get; set; }

        public GameObject firstSelectedGameObject { get; set; }

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        public bool sendNavigationEvents { get; set; } = true;

        public bool alreadySelecting { get { return m_SelectionGuard; } }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard || selected == m_CurrentSelected) return;
            m_SelectionGuard = true;
            if (m_CurrentSelected != null)
                foreach (var h in m_CurrentSelected.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
            m_CurrentSelected = selected;
            if (m_CurrentSelected != null)
                foreach (var h in m_CurrentSelected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
            m_SelectionGuard = false;
        }

        protected override void OnEnable()
        {
            if (current == null) current = this;
        }

        protected override void OnDisable()
        {
            if (current == this) current = null;
        }

        protected override void Start()
        {
            if (firstSelectedGameObject != null && m_CurrentSelected == null) SetSelectedGameObject(firstSelectedGameObject);
        }

        protected virtual void Update()
        {
            if (current != this) return;
            var module = GetComponent<BaseInputModule>();
            if (module != null && module.isActiveAndEnabled) module.Process();
        }
    }
}
