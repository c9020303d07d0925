using System;
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky.Records;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.QuestSystem {
	public class Blackboard : ISerializeToObjectTable {
			private const int Version = 2;
			private RecordElement _record;
			private Dictionary<string, BlackboardData> _bools = new Dictionary<string, BlackboardData>(StringComparer.OrdinalIgnoreCase);
			private Coroutine _alertProgressChangedRoutine = null;

			public Blackboard(bool isGameProgressBlackboard = false) {
				IsGameProgressBlackboard = isGameProgressBlackboard;
			}

			static public string CalculateMeta(Component comp) {
#if UNITY_EDITOR
				return string.Format(EditorComponentNameCacheAnimComponent.GetFriendlyName(comp));
#else
				return "Build";
#endif
			}

			public bool IsGameProgressBlackboard { get; private set; }

			public IEnumerable<KeyValuePair<string, BlackboardData>> EachValue {
				get {
					foreach (var kvp in _bools) {
						yield return kvp;
					}
				}
			}

			public void SerializeToObjectTable(ObjectTable.AccessStream stream) {
				int version = Version;
				stream.Serialize(ref version);
				if (version != Version) {
					return;
				}
				int count = _bools.Count;
				stream.Serialize(ref count);
				if (stream.IsWriting) {
					foreach (var kvp in _bools) {
						var key = kvp.Key;
						var data = kvp.Value;
						var val = data.BoolValue;
						var meta = data.Meta;
						stream.Serialize(ref key);
						stream.Serialize(ref val);
						stream.Serialize(ref meta);
					}
				} else {
					_bools.Clear();
					for (int i = 0; i < count; ++i) {
						string key = null;
						bool val = false;
						string meta = null;
						stream.Serialize(ref key);
						stream.Serialize(ref val);
						stream.Serialize(ref meta);
						SetBool(key, val, meta);
					}
				}
			}

			private IEnumerator NotifyProgressChanged() {
				yield return new WaitForEndOfFrame();
				_alertProgressChangedRoutine = null;
				GlobalEvents.Node.SendEvent(new GameProgressRequirement.GameProgressChangedEvent());
			}

			private void MarkDirty() {
				if(IsGameProgressBlackboard && _alertProgressChangedRoutine == null) {
					_alertProgressChangedRoutine = StaticCoroutine.Do(NotifyProgressChanged());
				}
				if (_record != null) {
					_record.MarkDirty();
				}
			}

			public bool IsBoolTrue(string key) {
				BlackboardData value;
				return _bools.TryGetValue(key, out value) && value.BoolValue;
			}

			private void SetBoolInternal(BlackboardData existingValue, string key, bool state, string meta) {
				if (existingValue == null) {
					existingValue = new BlackboardData(this, state, meta);
					_bools[key] = existingValue;
				}
				else {
					existingValue.SetValue(state, meta);
				}
				MarkDirty();
			}

			public void SetBool(string key, bool state, string meta) {
				if (string.IsNullOrEmpty(key)) {
					return;
				}
				BlackboardData value;
				if (_bools.TryGetValue(key, out value)) {
					if (value.BoolValue == state) {
						return;
					}
				}
				SetBoolInternal(value, key, state, meta);
			}

			public void SetBool(string key, bool state, Component source) {
				if (string.IsNullOrEmpty(key)) {
					return;
				}
				BlackboardData value;
				if (_bools.TryGetValue(key, out value)) {
					if (value.BoolValue == state) {
						return;
					}
				}
				var meta = CalculateMeta(source);
				SetBoolInternal(value, key, state, meta);
			}

			public void SetRecordElement(RecordElement record) {
				_record = record;
			}


    public class BlackboardData {
            public BlackboardData(Blackboard owner, bool state = true, string meta = null) {
                Owner = owner;
                BoolValue = state;
                Meta = meta;
            }

						public Blackboard Owner { get; private set; }
            public bool BoolValue { get; private set; }
            public string Meta { get; private set; }

						public void MarkDirty() {
							if(Owner != null) {
								Owner.MarkDirty();
							}
						}

            public void SetBoolValue(bool newValue) {
                if(BoolValue == newValue) {
                    return;
                }
                BoolValue = newValue;
                MarkDirty();
            }

            public void SetMeta(string newMeta) {
                if(Meta == newMeta) {
                    return;
                }
                Meta = newMeta;
                MarkDirty();
            }

            public void SetValue(bool state, string meta) {
                if(BoolValue == state && Meta == meta) {
                    return;
				}
                BoolValue = state;
                Meta = meta;
                MarkDirty();
            }
		}
	}
}
