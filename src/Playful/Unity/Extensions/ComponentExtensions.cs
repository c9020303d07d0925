using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;

namespace Playful.Unity.Extensions
{
    public static class ComponentExtensions
    {
        private const BindingFlags UnityObjectBindings = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Returns this component's position among the components of its own exact type on the same
        /// GameObject, or -1 if it is not found there.
        /// </summary>
        public static int GetMyComponentIdxPerType(this Component comp) {
            var comps = comp.GetComponents(comp.GetType());
            for (var i = 0; i < comps.Length; i++) {
                if (comps[i] == comp) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Get the component index of this one in all your components regardless of type.
        /// </summary>
        /// <param name="comp">Your target component</param>
        public static int GetMyComponentIdx(this Component comp) {
            // The index counts every component, so it changes whenever a component of any type is
            // added or removed above this one.
            var comps = comp.GetComponents<Component>();
            for (var i = 0; i < comps.Length; i++) {
                if (comps[i] == comp) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Collects the Components and GameObjects reachable through this component's fields into
        /// referenceList. Any exception is logged rather than thrown, so the set may be partly
        /// filled.
        /// </summary>
        public static void GetSceneObjectsReferencedByMe(this Component comp, HashSet<UnityEngine.Object> referenceList)
        {
            try
            {
                // Process all of our fields and look for Unity-derived references. Transfer them to the referenceList.
                List<object> scannedObjects = new List<object>();
                FindAllReferences(comp, referenceList, scannedObjects);
            }
            catch (System.Exception exc)
            {
                UnityEngine.Debug.LogError(exc.Message);
            }
        }

        /// <summary>
        /// Walks up the base-type chain because GetFields with NonPublic does not return private
        /// fields that are declared on base classes.
        /// </summary>
        private static IEnumerable<FieldInfo> GetAllFields(Type t, BindingFlags bindFlags)
        {
            if (t == null)
                return new List<FieldInfo>();

            return t.GetFields(bindFlags).Concat(GetAllFields(t.BaseType, bindFlags));
        }

        private static void FindAllReferences(object obj, HashSet<UnityEngine.Object> referenceList, List<object> scannedObjects)
        {
            if (obj == null)
                return;

            // The visited list stops cycles between objects from recursing forever. List.Contains
            // uses Equals, so Unity objects compare with Unity's equality.
            if (scannedObjects.Contains(obj))
                return;

            var type = obj.GetType();

            // Don't traverse into primitives and enums.
            if (type.IsPrimitive || type.IsEnum)
                return;

            // If this is a component with the "HideInInspector" hide flag, ignore it.
            var component = obj as Component;
            // Hidden components are skipped before they are marked as scanned, so any later
            // encounter checks them again and skips them again.
            if (component != null && ((component.hideFlags & HideFlags.HideInInspector)) > 0)
                return;

            scannedObjects.Add(obj);

            // We're only interested in Unity-derived types (Components, GameObjects and the like).
            // For all others, we need to iterate over their fields.
            FieldInfo[] fields = null;
            // A type can offer a public GetCustomFieldInfoForReferenceSearch method that returns
            // field names. Only those fields are then scanned, and base-class fields are read only
            // when they are visible through type.GetField.
            var customFieldInfo = type.GetMethod("GetCustomFieldInfoForReferenceSearch");
            if (customFieldInfo != null)
            {
                // Object provides custom field info (for efficiency)
                var fieldNames = (string[])customFieldInfo.Invoke(obj, null);
                if (fieldNames != null)
                {
                    List<FieldInfo> fieldInfoList = new List<FieldInfo>(fieldNames.Length);
                    for (int i = 0; i < fieldNames.Length; ++i)
                    {
                        // Null or empty names in the returned list are ignored. Names that do not
                        // resolve to a field are dropped without any error.
                        if (String.IsNullOrEmpty(fieldNames[i]))
                            continue;

                        FieldInfo fieldInfo = type.GetField(fieldNames[i], UnityObjectBindings);
                        if (fieldInfo != null)
                            fieldInfoList.Add(fieldInfo);
                    }

                    fields = fieldInfoList.ToArray();
                }
            }

            // We need to iterate on all fields of the type
            if (fields == null)
                fields = GetAllFields(type, UnityObjectBindings).ToArray();

            for (int i = 0; i < fields.Length; i++)
            {
                // Component and GameObject values are collected without being traversed, so
                // references held inside them are not followed.
                if (typeof(Component).IsAssignableFrom(fields[i].FieldType))
                {
                    // Component
                    var referencedComponent = fields[i].GetValue(obj) as Component;
                    if (referencedComponent != null)
                    {
                        referenceList.Add(referencedComponent);
                    }
                }
                else if (typeof(GameObject).IsAssignableFrom(fields[i].FieldType))
                {
                    // Gameobject
                    var gameObject = fields[i].GetValue(obj) as GameObject;
                    if (gameObject != null)
                    {
                        referenceList.Add(gameObject);
                    }
                }
                else if (fields[i].FieldType.IsArray)
                {
                    // Array type field (could be any array)
                    var elements = fields[i].GetValue(obj) as object[];
                    if (elements == null)
                        continue;

                    for (var n = 0; n < elements.Length; n++)
                    {
                        var value = elements[n] as Component;
                        if (value != null)
                        {
                            referenceList.Add(value);
                        }
                        else if (elements[n] as GameObject != null)
                        {
                            referenceList.Add((GameObject)elements[n]);
                        }
                        else
                        {
                            // Other non-Component elements are traversed rather
                            // than added. Null elements return at once.
                            FindAllReferences(elements[n], referenceList, scannedObjects);
                        }
                    }
                }
                else
                {
                    // Not a Unity-derived type, so we need to traverse into it recursively.
                    var value = fields[i].GetValue(obj);
                    // Strings and structs also go through this path. Primitives and enums stop at
                    // the check at the top of the method.
                    FindAllReferences(value, referenceList, scannedObjects);
                }
            }
        }
    }
}
