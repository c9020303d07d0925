/*
 * Per-object destruction record for DestructionQuestTracker. The destroyed flag is saved through a
 * record element and reported to the tracker.
 */
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using UnityEngine;

namespace Playful.SuperLucky.QuestSystem {
	public class DestructionQuestTrackerItem : MonoBehaviour, ISerializeToObjectTable {
		RecordElement _element;
		bool _wasDestroyed;
		DestructionQuestTracker _tracker;

		public bool WasDestroyed { get { return _wasDestroyed; } }
		public bool OnlyRememberAtCheckpoint { get; private set; }

		public void SetOnlyRememberAtCheckpoint(bool state) {
			OnlyRememberAtCheckpoint = state;
		}

		public void SerializeToObjectTable(ObjectTable.AccessStream stream) {
			stream.Serialize(ref _wasDestroyed);
			// Restores a saved destruction by destroying the object again. OnDestroy then sees
			// _wasDestroyed set and returns early.
			if (_wasDestroyed && !stream.IsWriting) {
				Destroy(gameObject);
			}
		}

		public void SetTracker(DestructionQuestTracker tracker) {
			_tracker = tracker;
		}

		private void Start() {
			var recordRoot = this.GetComponentInParent<RecordRootComponent>();
			// Checkpoint permanence when OnlyRememberAtCheckpoint is set, Level otherwise; the
			// tracker always sets it false.
			_element = recordRoot.RegisterElement(
				this,
				OnlyRememberAtCheckpoint ? RecordPermanence.Checkpoint : RecordPermanence.Level,
				RecordPermanence.Level
			);
		}

		private void OnDestroy() {
			// Destruction caused by loading or unloading a scene is not counted as the player
			// destroying the object.
			if (_wasDestroyed || Game.IsLoadingLevel || GameConfiguration.HasJustLoadedScene) {
				return;
			}
			_wasDestroyed = true;
			if (_element != null)
			{
				_element.SerializeToTable();
			}

			if (_tracker != null) {
				_tracker.CheckProgress();
			}
		}
	}
}
