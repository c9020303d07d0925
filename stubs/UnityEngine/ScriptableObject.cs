// Stand-in for UnityEngine.ScriptableObject: a data object outside any scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Builds data objects by reflection, sends Awake and OnEnable, later OnDisable and OnDestroy
    /// once; Live holds only weak references, so an object the .NET collector reclaims drops out,
    /// unlike Unity, which keeps it until destroyed or unloaded.
    /// </summary>
    public class ScriptableObject : Object
    {
        static readonly List<WeakReference<ScriptableObject>> _live = new List<WeakReference<ScriptableObject>>();

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = Make(type);
            so.Created();
            return so;
        }

        // Makes the object before its messages, so that the asset reader sets its fields first.
        internal static ScriptableObject Make(Type type)
        {
            // A type without a parameterless constructor is made without running its own constructor, as Unity does.
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            ScriptableObject so;
            if (type.GetConstructor(flags, null, Type.EmptyTypes, null) != null) so = (ScriptableObject)Activator.CreateInstance(type, true);
            else
            {
                so = (ScriptableObject)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                typeof(ScriptableObject).GetConstructor(flags, null, Type.EmptyTypes, null).Invoke(so, null);
            }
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
