/*
 * Asset that defines a quest: icon, required item and count, prerequisites, and an achievement to
 * unlock.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.Gameplay.GameProgress;
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.QuestSystem {
	[CreateAssetMenu]
	public class Quest : ScriptableObject {
		public Sprite QuestIcon;
		public QuestItem QuestItem;
		/// <summary>
		/// Keeps data saved under the older field name.
		/// </summary>
		[FormerlySerializedAs("QuestRequirements")]
		public List<GameProgressRequirement> QuestPrerequisites = new List<GameProgressRequirement>();
		public Achievements.AchievementTable.Achievements AchievementToUnlock;
		public int NumQuestItemsRequired = 1;
		public Quest(QuestItem questItem, int numQuestItemsRequired) {
			this.QuestItem = questItem;
			this.NumQuestItemsRequired = numQuestItemsRequired;
		}
	}
}
