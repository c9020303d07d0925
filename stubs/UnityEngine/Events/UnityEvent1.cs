// Stand-in for UnityEngine.Events.UnityEvent<T0>: calls its listeners with one argument when invoked.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }

        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var d in _listeners.ToArray()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
