/*
 * Keeps static typed config dictionaries that are tied to a user JSON file in the Config asset
 * folder. Calls to the methods marked Conditional are compiled in only where UNITY_EDITOR or
 * ALLOW_CONFIGS is defined, so elsewhere the dictionaries are never created. Init creates the
 * dictionaries, and Save, Set and RemoveConfig depend on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Playful.Unity.Debug;
using SimpleJSON;
using UnityEngine;

namespace Playful.Unity.Config
{
	public static class ConfigUtility
	{
		private static string _userConfigFilename = "user.cfg.json";

		private static Dictionary<string, string> _stringConfigs;
		private static Dictionary<string, int> _intConfigs;
		private static Dictionary<string, float> _floatConfigs;
		private static Dictionary<string, bool> _boolConfigs;

		/// <summary>
		/// Set by Init; Set and RemoveConfig return at once while it is false.
		/// </summary>
		private static bool _initialized;

		public static Dictionary<string, string> StringConfigs
		{
			get { return _stringConfigs; }
		}

		public static Dictionary<string, int> IntConfigs
		{
			get { return _intConfigs; }
		}

		public static Dictionary<string, float> FloatConfigs
		{
			get { return _floatConfigs; }
		}

		public static Dictionary<string, bool> BoolConfigs
		{
			get { return _boolConfigs; }
		}

		/// <summary>
		/// Calls to this method vanish from builds where neither symbol is defined; a second call
		/// keeps the existing dictionaries.
		/// </summary>
		[Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
		public static void Init()
		{
			if (_initialized)
				return;

			// Ordinal ignore-case keys, so "Speed" and "speed" refer to one entry.
			_stringConfigs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_intConfigs = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			_floatConfigs = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
			_boolConfigs = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

			_initialized = true;
		}

		[Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
		public static void Load()
		{
			string configText = GameDB.LoadStringAsset("/Config/" + _userConfigFilename);
			if (string.IsNullOrEmpty(configText))
				return;

			JSONNode json = GameDB.ParseJSON(configText);
			if (json == null)
				return;

			JSONClass jsonObject = json as JSONClass;
			if (jsonObject == null)
				return;
			foreach (KeyValuePair<string, JSONNode> kvp in jsonObject)
			{
			}
		}

		[Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
		public static void Save()
		{
			JSONClass jsonObj = new JSONClass();

			foreach (KeyValuePair<string, bool> kvp in _boolConfigs)
			{
				jsonObj[kvp.Key] = new JSONData(kvp.Value);
			}

			foreach (KeyValuePair<string, float> kvp in _floatConfigs)
			{
				jsonObj[kvp.Key] = new JSONData(kvp.Value);
			}

			foreach (KeyValuePair<string, int> kvp in _intConfigs)
			{
				jsonObj[kvp.Key] = new JSONData(kvp.Value);
			}

			foreach (KeyValuePair<string, string> kvp in _stringConfigs)
			{
				jsonObj[kvp.Key] = kvp.Value;
			}

			GameDB.SaveJSONAsset(jsonObj, "/Config/" + _userConfigFilename);
		}

		[Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
		private static void InternalSet(string key, string value, bool checkIfAlreadySet)
		{
			if (_initialized && checkIfAlreadySet)
			{
				// We don't want to override anything that has already been set.
				bool alreadySet = IsSet(key);
				if (alreadySet)
					return;
			}

			int intVal;
			// Tries int, then float, then bool, and keeps the text as a string when all three
			// fail. Unlike the other parser, the float parse uses the current culture.
			if (Int32.TryParse(value, out intVal))
			{
				_intConfigs[key] = intVal;
			}
			else
			{
				float floatVal;
				if (float.TryParse(value, out floatVal))
				{
					_floatConfigs[key] = floatVal;
				}
				else
				{
					bool boolVal;
					if (Boolean.TryParse(value, out boolVal))
					{
						_boolConfigs[key] = boolVal;
					}
					else
					{
						_stringConfigs[key] = value;
					}
				}
			}
		}

		public static bool GetValue<T>(string configName, ref T value)
		{
			return false;
		}

		public static bool IsSet(string configName)
		{
			return false;
		}

		public static bool IsBoolSet(string configName)
		{
			return false;
		}

		[Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
		public static void Set(string configName, string value)
		{
		}

		[Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
		public static void Set<T>(string configName, T value)
		{
			if (!_initialized)
				return;

			// Only int, bool, float and string are stored; any other T is ignored. The same key
			// can end up in more than one dictionary, because a value is never removed from the
			// others here.
			Type type = typeof(T);
			if (type == typeof(int))
			{
				_intConfigs[configName] = (int) Convert.ChangeType(value, typeof(int));
			}
			else
			{
				if (type == typeof(bool))
				{
					_boolConfigs[configName] = (bool) Convert.ChangeType(value, typeof(bool));
				}
				else
				{
					if (type == typeof(float))
					{
						_floatConfigs[configName] = (float) Convert.ChangeType(value, typeof(float));
					}
					else
					{
						if (type == typeof(string))
						{
							_stringConfigs[configName] = (string) Convert.ChangeType(value, typeof(string));
						}
					}
				}
			}
		}

		[Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
		public static void RemoveConfig(string key)
		{
			if (!_initialized)
				return;

			// Checks bool, then float, then int, then string, and removes only the first match, so
			// a key held in two dictionaries needs two calls.
			if (_boolConfigs.ContainsKey(key))
			{
				_boolConfigs.Remove(key);
				return;
			}

			if (_floatConfigs.ContainsKey(key))
			{
				_floatConfigs.Remove(key);
				return;
			}

			if (_intConfigs.ContainsKey(key))
			{
				_intConfigs.Remove(key);
				return;
			}

			if (_stringConfigs.ContainsKey(key))
			{
				_stringConfigs.Remove(key);
				return;
			}
		}
	}
}
