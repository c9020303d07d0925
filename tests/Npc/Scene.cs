using System.Reflection;
using UnityEngine;

namespace Tests.Npc
{
    // Plays the scene's part: objects with the serialized fields a scene or asset would hold.
    static class Scene
    {
        public static T Set<T>(T target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return target; }
            }
            throw new System.MissingFieldException(target.GetType().Name, field);
        }

        public static object Get(object target, string field)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(target);
            }
            throw new System.MissingFieldException(target.GetType().Name, field);
        }

        // An inactive object, so that components get their fields before Awake and OnEnable, as in a loaded scene.
        public static GameObject Object(string name, Transform parent = null, Vector3 position = default(Vector3))
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.position = position;
            return go;
        }
    }
}
