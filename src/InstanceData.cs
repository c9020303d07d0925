using UnityEngine;
using System;
using System.Collections.Generic;

// Singleton pattern class to provide access to instance data, such as achievement progress, in an efficient manner.
public class InstanceData : MonoBehaviour {
	private static InstanceData _instance;

	private static void EnsureInstance() {
		if (_instance == null) {
			// Created on first use; every type instance lives on this object.
			_instance = new GameObject("_InstanceData").AddComponent<InstanceData>();
		}
	}

	// Each T is only instanced once
	private Dictionary<Type, object> _instancesByType = new Dictionary<Type, object>();
	private T GetInternal<T>() where T : class {
		object instance;
		if (!_instancesByType.TryGetValue(typeof(T), out instance)) {
			// T needs a public parameterless constructor. One shared instance is made per type and
			// kept for the object's lifetime.
			instance = Activator.CreateInstance<T>();
			_instancesByType[typeof(T)] = instance;
		}
		return (T)instance;
	}

	public static T Get<T>() where T : class {
		EnsureInstance();
		return _instance.GetInternal<T>();
	}
}
