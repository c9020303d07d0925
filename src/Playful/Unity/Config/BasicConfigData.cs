/*
 * Reads one JSON config asset into four case-insensitive dictionaries, one each for int, float,
 * bool and string values. Init runs Load once and sets the initialized flag only after Load
 * succeeds; Load sorts each top-level value into a dictionary with InternalSet. GetValue and IsSet
 * report nothing until that flag is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;

namespace Playful.Unity.Config
{
	public class BasicConfigData
	{
		/// <summary>
		/// Set only after Load succeeds, so a failed Init leaves this false and a later Init call
		/// tries Load again.
		/// </summary>
		private bool _initialized;

		/// <summary>
		/// Keys compare ordinally ignoring case, so "Volume" and "volume" are one entry; within
		/// Load a later such key replaces the earlier one.
		/// </summary>
		private Dictionary<string, string> _stringConfigs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, int> _intConfigs = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, float> _floatConfigs = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, bool> _boolConfigs = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Returns the dictionary itself, so changes made by callers change the stored config.
		/// </summary>
		public Dictionary<string, string> StringConfigs
		{
			get { return _stringConfigs; }
		}

		public Dictionary<string, int> IntConfigs
		{
			get { return _intConfigs; }
		}

		public Dictionary<string, float> FloatConfigs
		{
			get { return _floatConfigs; }
		}

		public Dictionary<string, bool> BoolConfigs
		{
			get { return _boolConfigs; }
		}

		private string _configFilename = "basic.cfg.json";

		public string ConfigFilename
		{
			get { return _configFilename; }
			set { _configFilename = value; }
		}

		public BasicConfigData(string configFileName)
		{
			_configFilename = configFileName;
		}

		public bool Init()
		{
			if (_initialized)
				return true;

			if (!Load())
				return false;

			_initialized = true;
			return true;
		}

		private bool Load()
		{
			// The asset path is "/Config/" followed by the file name, for example
			// "/Config/basic.cfg.json" with the default.
			string configText = GameDB.LoadStringAsset("/Config/" + ConfigFilename);
			if (string.IsNullOrEmpty(configText))
				return false;

			JSONNode json = GameDB.ParseJSON(configText);
			if (json == null)
				return false;

			// Only an object at the root is read; an array or a plain value makes Load fail.
			JSONClass jsonObject = json as JSONClass;
			if (jsonObject == null)
				return false;
			foreach (KeyValuePair<string, JSONNode> kvp in jsonObject)
			{
				InternalSet(kvp.Key, (string) kvp.Value, true);
			}

			return true;
		}

		private void InternalSet(string key, string value, bool checkIfAlreadySet)
		{
			// While Load runs, _initialized is still false, so this check is skipped and every key
			// from the file is stored.
			if (_initialized && checkIfAlreadySet)
			{
				// We don't want to override anything that has already been set.
				bool alreadySet = IsSet(key);
				if (alreadySet)
					return;
			}

			int intVal;
			// "3" becomes an int and "3.5" a float. "true" becomes a bool only after both number
			// parses fail. Float parsing uses the invariant culture.
			if (Int32.TryParse(value, out intVal))
			{
				_intConfigs[key] = intVal;
			}
			else
			{
				float floatVal;
				// AllowThousands means "1,000" fails the int parse above and is stored as the
				// float 1000.
				if (float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out floatVal))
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

		/// <summary>
		/// Chooses the dictionary from T and leaves value unchanged when nothing matches; any T
		/// other than int, float or bool, such as double, is looked up in the string dictionary.
		/// </summary>
		public bool GetValue<T>(string configName, ref T value)
		{
			if (!_initialized)
				return false;

			Type type = typeof(T);
			if (type == typeof(int))
			{
				if (_intConfigs.ContainsKey(configName))
				{
					value = (T) Convert.ChangeType(_intConfigs[configName], type);
					return true;
				}
			}
			else
			{
				if (type == typeof(float))
				{
					if (_floatConfigs.ContainsKey(configName))
					{
						value = (T) Convert.ChangeType(_floatConfigs[configName], type);
						return true;
					}
				}
				else
				{
					if (type == typeof(bool))
					{
						if (_boolConfigs.ContainsKey(configName))
						{
							value = (T) Convert.ChangeType(_boolConfigs[configName], type);
							return true;
						}
					}
					else
					{
						if (_stringConfigs.ContainsKey(configName))
						{
							value = (T) Convert.ChangeType(_stringConfigs[configName], type);
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// A key counts as set if any of the four dictionaries holds it.
		/// </summary>
		public bool IsSet(string configName)
		{
			if (!_initialized)
				return false;

			return _intConfigs.ContainsKey(configName) || _floatConfigs.ContainsKey(configName) || _boolConfigs.ContainsKey(configName) || _stringConfigs.ContainsKey(configName);
		}
	}
}
