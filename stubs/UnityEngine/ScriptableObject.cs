// Stand-in for UnityEngine.ScriptableObject: a data object outside any scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        static readonly List<WeakReference<ScriptableObject>> _live = new List<WeakReference<ScriptableObject>>();

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Created();
            return so;
        }

        internal void Created()
        {
            _live.Add(new WeakReference<ScriptableObject>(this));
            EngineLoop.CallMessage(this, "Awake");
            EngineLoop.CallMessage(this, "OnEnable");
        }

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            EngineLoop.CallMessage(this, "OnDisable");
            EngineLoop.CallMessage(this, "OnDestroy");
            _destroyed = true;
        }

        internal static IEnumerable<ScriptableObject> Live()
        {
            _live.RemoveAll(w => !w.TryGetTarget(out var so) || so._destroyed);
            foreach (var w in _live.ToArray()) if (w.TryGetTarget(out var so)) yield return so;
        }
    }
}
