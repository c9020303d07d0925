// Stand-in for UnityEngine.Events.UnityEvent: calls its listeners when invoked.
using System;

namespace UnityEngine.Events
{
    /// <summary>
    /// Unlike Unity, skips persistent (inspector) listeners.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }

        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (var d in _listeners.ToArray()) ((UnityAction)d)();
        }
    }
}
