/*
 * Runtime progress of one quest: a state and an item count checked against the Quest asset.
 */
using System;
using Playful.Events;
using UnityEngine;

namespace Playful.SuperLucky.QuestSystem {
	[Serializable]
	public class QuestInfo {
		public enum QuestProgressInfo {
			NotStarted,
			InProgress,
			Satisfied,
			Completed
		}

		public string QuestID;
		public Quest Quest;
		public QuestProgressInfo QuestProgress;
		public int CurrentItemsActivated;

		public QuestInfo(string name, Quest quest) {
			this.QuestID = name;
			this.Quest = quest;
			this.QuestProgress = QuestProgressInfo.NotStarted;
			this.CurrentItemsActivated = 0;
		}

		public void UpdateQuestProgress(int progress) {
			CurrentItemsActivated += progress;
			// Completed is never left. Otherwise the count picks the state: required 3 with 2
			// already activated plus 1 gives 3, so the quest is Satisfied.
			QuestProgress = QuestProgress != QuestInfo.QuestProgressInfo.Completed ? CurrentItemsActivated < Quest.NumQuestItemsRequired ? QuestProgressInfo.InProgress : QuestProgressInfo.Satisfied : QuestProgress;

			// Runs on every update that leaves the quest Satisfied, and skips quests whose
			// achievement is Invalid.
			if (QuestProgress == QuestProgressInfo.Satisfied) {
				// Achievement unlocks
				var achievement = Unity.Config.TypeRegistry.Resolve<Achievements.IAchievementHandler>();
				if (achievement != null && Quest.AchievementToUnlock != Achievements.AchievementTable.Achievements.Invalid) {
					var achievementId = Achievements.AchievementTable.AchievementIdToString(Quest.AchievementToUnlock);
					achievement.UnlockAchievement(achievementId);
				}
			}
		}

		public void UpdateQuestProgressDialogue() {
			if (Quest == null || !Gameplay.GameProgress.GameProgressRequirement.AreAllPrerequisitesComplete(Quest.QuestPrerequisites)) {
				return;
			}

			QuestProgressInfo newProgress = QuestProgress;

			// Only NotStarted→InProgress and Satisfied→Completed advance; the change is sent as an
			// event instead of being set here.
			switch (QuestProgress) {
			case QuestProgressInfo.NotStarted:
				newProgress = QuestProgressInfo.InProgress;
				break;
			case QuestProgressInfo.Satisfied:
				newProgress = QuestProgressInfo.Completed;
				break;
			}

			if (newProgress != QuestProgress) {
				QuestManager.Instance.SendEvent(new Events.QuestEvent(QuestID, newProgress));
			}
		}
	}
}
