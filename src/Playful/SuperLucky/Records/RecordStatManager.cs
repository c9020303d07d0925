/*
 * Stats live as floats and strings in dictionaries inside each StatStorage, and Stat and
 * StringStat are thin handles that bind a key to one store. A setter marks the store's record
 * element dirty only when the value actually changes. SerializeToObjectTable writes or reads a
 * whole store as one flat sequence. The manager builds and registers the three stores in its
 * constructor, and Refresh registers the matching ones again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Records
{
	/// <summary>
	/// Named numeric and text stats of one record, kept in three stores that are saved as record
	/// elements of different permanence: RunStats (Checkpoint to Level, never on disk),
	/// LevelPermanentStats (Checkpoint to Disk) and DiskStats (Disk only).
	/// </summary>
	public class RecordStatManager
	{
		public class StatStorage : ISerializeToObjectTable
		{
			public enum UpdateType
			{
				Replace,
				Sum,
				Max,
				Min
			}

			private readonly Dictionary<string, float> _stats = new Dictionary<string, float>();
			private readonly Dictionary<string, string> _stringStats = new Dictionary<string, string>();
			/// <summary>
			/// Null until Register runs, and still null if the register returns no element; while
			/// it is null, changes stay in memory and nothing is marked dirty.
			/// </summary>
			private RecordElement _element;

			public StatStorage(string id, RecordPermanence minPermanence, RecordPermanence maxPermanence)
			{
				ID = id;
				MinPermanence = minPermanence;
				MaxPermanence = maxPermanence;
			}

			public string ID { get; private set; }
			public RecordPermanence MinPermanence { get; private set; }
			public RecordPermanence MaxPermanence { get; private set; }

			public IEnumerable<KeyValuePair<string, float>> Stats
			{
				get
				{
					foreach (KeyValuePair<string, float> kvp in _stats)
					{
						yield return kvp;
					}
				}
			}

			internal void Register(SuperLuckyRecordManager.ElementRegister register)
			{
				// Both dictionaries are emptied before registering, so any values set before this
				// call are dropped.
				_stats.Clear();
				_stringStats.Clear();
				_element = register.RegisterElement(ID, this, MinPermanence, MaxPermanence);
			}

			void MarkDirty()
			{
				if (_element != null)
				{
					_element.MarkDirty();
				}
			}

			public bool TryGetStat(string key, out float value)
			{
				return _stats.TryGetValue(key, out value);
			}

			public bool TryGetIntStat(string key, out int value)
			{
				float stat;
				bool found = _stats.TryGetValue(key, out stat);
				// A missing key leaves stat at 0, so value becomes 0 and false is returned.
				// Mathf.RoundToInt rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
				value = Mathf.RoundToInt(stat);
				return found;
			}

			public float GetStat(string key)
			{
				float value;
				_stats.TryGetValue(key, out value);
				return value;
			}

			public int GetIntStat(string key)
			{
				return Mathf.RoundToInt(GetStat(key));
			}

			public void SetStat(string key, float value)
			{
				float old;
				// Uses exact float comparison: storing the same value again neither writes nor
				// marks dirty, while a new key is stored even when its value is 0.
				if (_stats.TryGetValue(key, out old) && old == value)
				{
					return;
				}

				_stats[key] = value;
				MarkDirty();
			}

			/// <summary>Max and Min take the value as it is when the stat was never set.</summary>
			public void UpdateStat(string key, float value, UpdateType updateType)
			{
				float old;
				bool exists = _stats.TryGetValue(key, out old);
				switch (updateType)
				{
					// A missing key reads as 0, so a Sum of 3 on a new stat stores 3 and a further
					// Sum of 2 gives 5; Replace passes the value through unchanged.
					case UpdateType.Sum: value += old; break;
					case UpdateType.Max: value = exists ? Mathf.Max(old, value) : value; break;
					case UpdateType.Min: value = exists ? Mathf.Min(old, value) : value; break;
				}

				SetStat(key, value);
			}

			public string GetStringStat(string key)
			{
				string value;
				_stringStats.TryGetValue(key, out value);
				return value;
			}

			public void SetStringStat(string key, string value)
			{
				string old;
				if (_stringStats.TryGetValue(key, out old) && old == value)
				{
					return;
				}

				_stringStats[key] = value;
				MarkDirty();
			}

			public void SerializeToObjectTable(ObjectTable.AccessStream stream)
			{
				int count = _stats.Count;
				int stringCount = _stringStats.Count;
				if (stream.IsWriting)
				{
					// The layout is count, then key and value pairs, then stringCount and its
					// pairs; the reading branch below must consume them in this same order.
					stream.Serialize(ref count);
					foreach (KeyValuePair<string, float> kvp in _stats)
					{
						string key = kvp.Key;
						float value = kvp.Value;
						stream.Serialize(ref key);
						stream.Serialize(ref value);
					}

					stream.Serialize(ref stringCount);
					foreach (KeyValuePair<string, string> kvp in _stringStats)
					{
						string key = kvp.Key;
						string value = kvp.Value;
						stream.Serialize(ref key);
						stream.Serialize(ref value);
					}
					return;
				}

				_stats.Clear();
				_stringStats.Clear();
				// Reset to 0 because Serialize leaves the value untouched when the table has run
				// out, so an empty table yields no stats instead of reusing the current count.
				count = 0;
				stream.Serialize(ref count);
				for (int i = 0; i < count; i++)
				{
					// Starting at null means a pair cut short by the end of the table fails the
					// key check below and adds no entry.
					string key = null;
					float value = 0f;
					stream.Serialize(ref key);
					stream.Serialize(ref value);
					if (key != null)
					{
						_stats[key] = value;
					}
				}

				stringCount = 0;
				stream.Serialize(ref stringCount);
				for (int i = 0; i < stringCount; i++)
				{
					string key = null;
					string value = null;
					stream.Serialize(ref key);
					stream.Serialize(ref value);
					if (key != null)
					{
						_stringStats[key] = value;
					}
				}
			}
		}

		public class Stat
		{
			public Stat(string key, StatStorage storage)
			{
				Key = key;
				Storage = storage;
			}

			public string Key { get; private set; }
			public StatStorage Storage { get; private set; }

			public float GetValue() { return Storage.GetStat(Key); }
			/// <summary>
			/// Rounded the same way as GetIntStat, so a stored 2.5 reads back as 2.
			/// </summary>
			public int GetIntValue() { return Storage.GetIntStat(Key); }
			public void SetValue(float value) { Storage.SetStat(Key, value); }
			public void Increment(float amount = 1f) { Storage.UpdateStat(Key, amount, StatStorage.UpdateType.Sum); }
			public override string ToString() { return GetValue().ToString(); }
		}

		public class StringStat
		{
			public StringStat(string key, StatStorage storage)
			{
				Key = key;
				Storage = storage;
			}

			public string Key { get; private set; }
			public StatStorage Storage { get; private set; }

			public string GetValue() { return Storage.GetStringStat(Key); }
			public void SetValue(string value) { Storage.SetStringStat(Key, value); }
			public override string ToString() { return GetValue(); }
		}

		private readonly SuperLuckyRecordManager.ElementRegister _register;
		private readonly StatStorage[] _storages;

		public RecordStatManager(SuperLuckyRecordManager.ElementRegister register)
		{
			_register = register;
			RunStats = new StatStorage("RunStats", RecordPermanence.Checkpoint, RecordPermanence.Level);
			LevelPermanentStats = new StatStorage("LevelPermanentStats", RecordPermanence.Checkpoint, RecordPermanence.Disk);
			DiskStats = new StatStorage("DiskStats", RecordPermanence.Disk, RecordPermanence.Disk);
			_storages = new[] { RunStats, LevelPermanentStats, DiskStats };

			// Registering here attaches each store before any handle can be made from this
			// manager.
			for (int i = 0; i < _storages.Length; i++)
			{
				_storages[i].Register(_register);
			}
		}

		public StatStorage RunStats { get; private set; }
		public StatStorage LevelPermanentStats { get; private set; }
		public StatStorage DiskStats { get; private set; }

		/// <summary>
		/// Handles hold no value of their own, so two handles with the same key and store see the
		/// same stat.
		/// </summary>
		public Stat SetupStat(string name, StatStorage storage)
		{
			return new Stat(name, storage);
		}

		public StringStat SetupStringStat(string name, StatStorage storage)
		{
			return new StringStat(name, storage);
		}

		/// <summary>
		/// Reloads every store whose shortest permanence is at or below the given one from the
		/// nearest longer-lived saved copy, after its buckets were cleared (a life or a level
		/// lost, a level started).
		/// </summary>
		public void Refresh(RecordPermanence permanence)
		{
			for (int i = 0; i < _storages.Length; i++)
			{
				// Only MinPermanence is compared. RunStats and LevelPermanentStats both start at
				// Checkpoint, so any call that reaches one also reaches the other, and
				// re-registering empties each reached store first.
				if (_storages[i].MinPermanence <= permanence)
				{
					_storages[i].Register(_register);
				}
			}
		}
	}
}
