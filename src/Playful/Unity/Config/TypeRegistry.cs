/*
 * Maps each interface type to one registered instance. Register logs an error and returns when the
 * type is not an interface, the instance is null or the type is already taken, so the first
 * registration stays. Resolve runs Game.EnsureSetup when GameConfiguration.Instance is null, then
 * looks up the type; on a miss it logs an error and returns null.
 */
using System;
using System.Collections.Generic;
using Playful.SuperLucky.Global;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.Unity.Config
{
	public static class TypeRegistry
	{
		private static readonly Dictionary<Type, object> Types = new Dictionary<Type, object>();

		public static void Register<T>(T concrete) where T : class
		{
			if (!typeof(T).IsInterface)
			{
				DebugPlayful.LogError("Invalid argument: type is not an interface");
				return;
			}

			if (concrete == null)
			{
				DebugPlayful.LogError("Invalid argument: concrete is null");
				return;
			}

			if (Types.ContainsKey(typeof(T)))
			{
				DebugPlayful.LogError("Type is already registered: " + typeof(T));
				return;
			}

			Types[typeof(T)] = concrete;
		}

		public static T Resolve<T>() where T : class
		{
			if (GameConfiguration.Instance == null)
				Game.EnsureSetup();

			if (!Types.TryGetValue(typeof(T), out var concrete))
			{
				DebugPlayful.LogError("Failed to resolve type: " + typeof(T));
			}

			return concrete as T;
		}
	}
}
