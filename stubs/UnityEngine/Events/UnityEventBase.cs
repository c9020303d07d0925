// Stand-in for UnityEngine.Events.UnityEventBase: keeps the listeners added at run time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> _listeners = new List<Delegate>();

        public void RemoveAllListeners() { _listeners.Clear(); }

        /// <summary>
        /// Always 0 here; Unity counts inspector-set listeners.
        /// </summary>
        public int GetPersistentEventCount() { return 0; }

        internal void Add(Delegate d) { if (d != null) _listeners.Add(d); }

        internal void Remove(Delegate d) { _listeners.Remove(d); }
    }
}
