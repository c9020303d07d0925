using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Playful.Events
{
	/// <summary>
	/// Copies the inspector settings of an object: SerializeObject takes the values of its
	/// serialized fields (public, or marked SerializeField), DeserializeObject puts them on another
	/// object of the same type.
	/// </summary>
	public static class Serialization
	{
		public static Dictionary<string, object> SerializeObject(object source)
		{
			var values = new Dictionary<string, object>();
			foreach (FieldInfo field in SerializedFields(source.GetType()))
			{
				values[field.DeclaringType.FullName + "." + field.Name] = field.GetValue(source);
			}
			return values;
		}

		public static void DeserializeObject(object target, Dictionary<string, object> values)
		{
			foreach (FieldInfo field in SerializedFields(target.GetType()))
			{
				if (values.TryGetValue(field.DeclaringType.FullName + "." + field.Name, out object value))
				{
					field.SetValue(target, value);
				}
			}
		}

		private static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) &&
						(field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
					{
						yield return field;
					}
				}
			}
		}
	}
}
