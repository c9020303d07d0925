// Stand-in for UnityEngine.UI.Button: a Selectable with an onClick event that keeps its listeners.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }
    }
}
