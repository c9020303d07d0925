/*
 * Tracks a set of scene objects and advances a quest as they are destroyed. On Start, every object
 * in _objectsToTrack gets a DestructionQuestTrackerItem, and DestructionQuestTrackerGroup objects
 * are expanded into their children. Each item calls CheckProgress when it is destroyed. Once every
 * object is gone, the tracker shows a toast, marks the quest Satisfied, fires _triggerOnComplete,
 * plays or skips a celebration and marks a checkpoint. A separate cutscene trigger later moves a
 * Satisfied quest to Completed.
 */
using System.Collections;
using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.Audio;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Records.Helpers;
using Playful.SuperLucky.Ui;
using Playful.Unity;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.QuestSystem {
	public class DestructionQuestTracker : MonoBehaviour {
		[SerializeField] private Quest _quest = default;
		[SerializeField, SharedTrigger(VisualLinkType.Trigger)] private string _triggerOnComplete = default;
		[SerializeField] private List<GameObject> _objectsToTrack = new List<GameObject>();
		[SerializeField, SharedTrigger(VisualLinkType.Trigger, false)] private string _receiverOnCutsceneComplete = default;
		[SerializeField] private bool _skipCelebration = default;
		[SerializeField, Tooltip("If true, the quest will be set to complete and fire off the completion trigger before the Celebration.")] private bool _setCompleteImmediately = default;
		[SerializeField] private bool _dropCarriedObjectBeforeCelebration = default;

		/// <summary>
		/// -1 never matches a real count, so the first CheckProgress always treats progress as
		/// changed.
		/// </summary>
		private int _previousExisting = -1;
		private bool _started;

		private void OnCutsceneComplete() {
			var info = QuestManager.GetQuestInfo(_quest.name);
			// Only a Satisfied quest is promoted; in any other state the cutscene trigger does
			// nothing.
			if (info.QuestProgress == QuestInfo.QuestProgressInfo.Satisfied) {
				QuestManager.Instance.Events.SendEvent(new Events.QuestEvent(_quest.name, QuestInfo.QuestProgressInfo.Completed));
			}
		}

		private void SetProgress(QuestInfo.QuestProgressInfo progress) {
			var info = QuestManager.GetQuestInfo(_quest.name);
			// Sending only on change avoids repeating quest events for the same state.
			if (info.QuestProgress != progress) {
				QuestManager.Instance.Events.SendEvent(new Events.QuestEvent(_quest.name, progress));
			}
		}

		private void SetupObject(GameObject go) {
			if (go == null) {
				return;
			}

			// Each object gets its own record root and an item that saves destruction at Level
			// permanence.
			RecordRootComponent.AddIfMissing(go);

			var destructionTracker = go.AddComponent<DestructionQuestTrackerItem>();
			destructionTracker.SetOnlyRememberAtCheckpoint(false);

			// deactivate regular record
			var rememberDestruction = go.GetComponent<RememberDestruction>();
			// The item's record replaces the object's usual destruction memory, so the two don't
			// both restore it.
			if (rememberDestruction != null) {
				rememberDestruction.SetShouldRememberDestruction(false);
			}

			destructionTracker.SetTracker(this);
		}

		private void Start() {
			// setup children if group
			for (int i = 0; i < _objectsToTrack.Count; ++i) {
				var go = _objectsToTrack[i];
				var group = go != null ? go.GetComponent<DestructionQuestTrackerGroup>() : null;
				// The group object is swapped for its first child and the other children are
				// appended. The loop re-reads Count, so appended children are set up in later
				// iterations.
				if (group != null) {
					for (int j = 0; j < go.transform.childCount; ++j) {
						var child = go.transform.GetChild(j);
						if (j == 0) {
							_objectsToTrack[i] = child.gameObject;
							SetupObject(child.gameObject);
						}
						else {
							_objectsToTrack.Add(child.gameObject);
						}
					}
				}
				else {
					SetupObject(go);
				}
			}

			SharedTrigger.Listen(this, OnCutsceneComplete, _receiverOnCutsceneComplete);
			StaticCoroutine.Do(InitializationRoutine());

		}

		/// <summary>
		/// Waits two frames before the first check and stops if this component was destroyed
		/// meanwhile.
		/// </summary>
		IEnumerator InitializationRoutine() {
			yield return null;
			yield return null;
			if (this == null) {
				yield break;
			}
			_started = true;

			CheckProgress();
		}

		private void OnCelebrationComplete() {
			if (!_setCompleteImmediately) {
				SetProgress(QuestInfo.QuestProgressInfo.Satisfied);
				SharedTrigger.Send(this, _triggerOnComplete);
			}

			// After completion the player's position is saved as a checkpoint, whether or not the
			// celebration ran.
			if (CheckpointManager.GetOrCreateCheckpointPosition(out var pos)) {
				CheckpointManager.MarkCheckpoint(pos);
			}
		}

		public void CheckProgress() {
			// Calls arriving before the initialization routine has finished are ignored.
			if (!_started || _quest == null) {
				return;
			}

			var info = QuestManager.GetQuestInfo(_quest.name);
			// Relies on enum order: both Satisfied and Completed stop further counting.
			if (info != null && info.QuestProgress >= QuestInfo.QuestProgressInfo.Satisfied) {
				return;
			}
			int existingCount = 0;

			for (int i = 0; i < _objectsToTrack.Count; ++i) {
				var go = _objectsToTrack[i];
				if (go == null) {
					continue;
				}
				var destructionTracker = go.GetComponent<DestructionQuestTrackerItem>();
				// Objects without an item or already destroyed count as gone.
				if (destructionTracker == null || destructionTracker.WasDestroyed) {
					continue;
				}
				++existingCount;
			}

			if (existingCount != _previousExisting) {
				_previousExisting = existingCount;

				// progress has changed
				if (existingCount == 0) {
					// complete!
					ToastContent toastContent = ToastContent.CreateRaw("Quest",$"{_objectsToTrack.Count}/{_objectsToTrack.Count}",_quest.QuestIcon);
					UiToast.Show("quest_status",toastContent);

					// With this flag, completion is announced here; otherwise
					// OnCelebrationComplete does it.
					if (_setCompleteImmediately) {
						SetProgress(QuestInfo.QuestProgressInfo.Satisfied);
						SharedTrigger.Send(this, _triggerOnComplete);
					}

					if (_skipCelebration) {
						OnCelebrationComplete();
						return;
					}

					if (PlayerController.Instance != null && _dropCarriedObjectBeforeCelebration) {
						PlayerController.Instance.TryDropPickup();
					}


					// Pulls the player out of any burrow along its current heading before the
					// celebration starts.
					var evt = new ExitBurrowInteractionEvent(this, PlayerController.Instance.Velocity.normalized, 0f);
					PlayerController.Instance.SendEvent(evt);
					TrinketRewardManager.DoCelebration(null, OnCelebrationComplete);
				}
				else if (existingCount < _objectsToTrack.Count) {
					// progressed
					this.SetProgress(QuestInfo.QuestProgressInfo.InProgress);
					// Shows destroyed/total, e.g. 5 tracked with 2 left gives "3/5". A count equal
					// to the total shows nothing.
					ToastContent toastContent = ToastContent.CreateRaw("Quest", $"{_objectsToTrack.Count - existingCount}/{_objectsToTrack.Count}",_quest.QuestIcon);
					UiToast.Show("quest_status",toastContent);
				}
			}
		}

		/// <summary>
		/// Draws the outgoing trigger and incoming receiver links in the editor.
		/// </summary>
		private void OnDrawGizmos() {
			VisualLinkManager.DrawOutputTrigger(_triggerOnComplete, this);
			VisualLinkManager.DrawInputTrigger(_receiverOnCutsceneComplete, this);
		}
	}
}
