// Stand-in only: copies a GameObject tree and the serialized fields of its components for Instantiate,
// pointing references inside the copy at the copy, as Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        internal static object NewInstance(Type type) { return Activator.CreateInstance(type, true); }

        internal static GameObject CloneTree(GameObject source, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneObjects(source, null, map, pairs);
            foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map);
            return root;
        }

        static GameObject CloneObjects(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var copy = new GameObject(source.name, false);
            map[source] = copy;
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.isStatic = source.isStatic;
            copy.hideFlags = source.hideFlags;
            if (!source.activeSelf) copy.SetActive(false);
            Transform st = source.transform, ct = copy.transform;
            if (!(st.GetType() == typeof(Transform)))
            {
                var rect = (Transform)NewInstance(st.GetType());
                rect._gameObject = copy;
                copy._components[0] = rect;
                ct = rect;
                pairs.Add(new KeyValuePair<Component, Component>(st, ct));
            }
            map[st] = ct;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            if (parent != null) { parent._children.Add(ct); SetParentField(ct, parent); }
            copy._scene = parent != null ? parent.gameObject._scene : SceneManagement.SceneManager.GetActiveScene();
            foreach (var c in source._components)
            {
                if (c is Transform || c._destroyed) continue;
                var cc = (Component)NewInstance(c.GetType());
                map[c] = cc;
                cc._gameObject = copy;
                copy._components.Add(cc);
                if (c is Behaviour b) ((Behaviour)cc).enabled = b.enabled;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in st) CloneObjects(child.gameObject, ct, map, pairs);
            return copy;
        }

        static readonly FieldInfo _parentField = typeof(Transform).GetField("_parent", BindingFlags.Instance | BindingFlags.NonPublic);

        static void SetParentField(Transform child, Transform parent) { _parentField.SetValue(child, parent); }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        internal static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t.Namespace == "UnityEngine" && (t == typeof(Transform) || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(ScriptableObject))) break;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) && !(t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && !f.IsInitOnly && !f.IsStatic)) continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object uo) return map.TryGetValue(uo, out var mapped) ? mapped : value;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsPointer) return value;
            // The map makes two fields that refer to one plain object share one copy, and lets
            // cycles close. Unity's serializer, outside SerializeReference, gives each such field
            // its own copy.
            if (map.TryGetValue(value, out var done)) return done;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (var item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            if (type.IsValueType)
            {
                // A struct without Serializable passes through here, so the copy gets the
                // original's value. Unity does not serialize such a field, so its clone keeps the
                // value the new instance starts with.
                if (type.Namespace == "UnityEngine" || !type.IsSerializable) return value;
                object boxed = value;
                object copy = Activator.CreateInstance(type);
                CopyPlainFields(boxed, copy, map);
                return copy;
            }
            if (type.IsSerializable && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object copy = NewInstance(type);
                map[value] = copy;
                CopyPlainFields(value, copy, map);
                return copy;
            }
            // A class without Serializable ends here, and the copy shares the original's object.
            // Unity does not serialize such a field and leaves the copy's own starting value.
            return value;
        }

        static void CopyPlainFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) f.SetValue(target, CopyValue(f.GetValue(source), map));
        }
    }
}
