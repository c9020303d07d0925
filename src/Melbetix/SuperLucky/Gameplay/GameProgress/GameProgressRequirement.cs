namespace Playful.SuperLucky.Gameplay.GameProgress {
	using EditorHelpers;
	using Global;
	using QuestSystem;
	using Records;
	using StatTracking;
	using System;
	using System.Collections.Generic;
	using Trinkets;
	using Unity;
	using Unity.Config;
	using Unity.Events;
	using static Unity.Events.SharedTriggerable;
	using UnityEngine;
	using WorldMap;
	using Debug = UnityEngine.Debug;
	using Object = UnityEngine.Object;

	/// <summary>
	/// A single condition on game progress. Typically done to unlock story related game logic.
	/// </summary>
	[Serializable]
	public class GameProgressRequirement {
		public enum GameProgressRequirementType { None, Quest, Blackboard, Signal, Stat, UnlockedLevel, ShamrockCount, UnlockedChapter, ShamrockPercentage, CollectedShamrock, CompleteLevel, TotalGameShamrockPercentage };

		/// <summary>
		/// Decide what condition will be listened to.
		/// </summary>
		public GameProgressRequirementType RequirementType = GameProgressRequirementType.Quest;
		/// <summary>
		/// What Quest to listen to.
		/// </summary>
		public Quest RequiredQuest;
		/// <summary>
		/// What progress of the quest to require.
		/// </summary>
		public QuestInfo.QuestProgressInfo RequiredQuestState = QuestInfo.QuestProgressInfo.Completed;
		/// <summary>
		/// What Blackboard to listen to.
		/// </summary>
		public string RequiredBlackboardString;
		/// <summary>
		/// Whether the required blackboard string needs to exist or not.
		/// </summary>
		public bool RequiredBlackboardStringExists = true;
		/// <summary>
		/// What Signal to listen to.
		/// </summary>
		public SignalState RequiredSignal;
		/// <summary>
		/// The name of the stat to be tracked
		/// </summary>
		public string RequiredStatName = string.Empty;
		/// <summary>
		/// The amount to consider the stat requirement to be true.
		/// </summary>
		public float RequiredStatCount = -1;
		/// <summary>
		/// What level to listen to.
		/// </summary>
		public string LevelSceneName;
		/// <summary>
		/// Require this level to be complete or incomplete.
		/// </summary>
		public bool LevelIsComplete;
		/// <summary>
		/// Require this level to be unlocked or not.
		/// </summary>
		public bool LevelIsUnlocked = true;
		/// <summary>
		/// Require this number of shamrocks collected at the same time.
		/// </summary>
		public int ShamrockCount;
		/// <summary>
		/// The region to require this number of shamrocks in.
		/// </summary>
		public string RegionName;

		public string ChapterName;

		public bool ChapterIsUnlocked = true;


		/// <summary>
		/// The minimum % of the needed shamrocks that should have been collected.
		/// Eg. If total is 10, a value of 100 requires all 10 collected. A value of 80 requires the minimum of 8 to be collected.
		/// </summary>
		[Range(0, 100)]
		public int ShamrockPercentage;
		public CollectionStatusType CollectionStatusType;

		/// <summary>
		/// Event sent from the global triggers singleton when a progress condition has changed. Should be re-evaluated the condition for true or false.
		/// </summary>
		public class GameProgressChangedEvent { }

		/// <summary>
		/// Evaluate whether this requirement is currently met.
		/// </summary>
		public bool IsRequirementComplete() {
			// Stays false unless a case below sets it, so a missing manager or an unhandled type
			// counts as not met.
			bool triggered = false;

			switch(RequirementType) {
			case GameProgressRequirementType.None:
				triggered = false;
				break;
			case GameProgressRequirementType.Quest:
				// Looked up by the quest asset's name, so RequiredQuest must be assigned; a quest
				// with no info yet fails the check.
				QuestInfo quest = QuestManager.GetQuestInfo(RequiredQuest.name);
				if(quest == null) {
					triggered = false;
				} else {
					triggered = quest.QuestProgress == RequiredQuestState;
				}
				break;
			case GameProgressRequirementType.Blackboard:
				// With RequiredBlackboardStringExists false this passes when the flag is not true,
				// but never when the record manager or blackboard is missing.
				triggered = SuperLuckyRecordManager.Instance != null && SuperLuckyRecordManager.Instance.GlobalBlackboard != null &&
					SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue(RequiredBlackboardString) == RequiredBlackboardStringExists;
				break;
			case GameProgressRequirementType.Signal:
				triggered = GameConfiguration.HasSignalState(RequiredSignal);
				break;
			case GameProgressRequirementType.Stat:
				var statTracker = TypeRegistry.Resolve<IStatTracker>();
				// RequiredStatCount defaults to -1, so an unset count is met by any stat value of
				// -1 or more.
				triggered = statTracker.GetStatValueAnywhere(RequiredStatName) >= RequiredStatCount;
				break;
			case GameProgressRequirementType.UnlockedLevel:
				float unlockTime = -1;
				unlockTime = SuperLuckyRecordManager.Instance.GetOrCreateLevelInfo(LevelSceneName).LevelStats.LevelUnlocked.GetIntValue();
				// Any unlock value of 1 or more counts as unlocked; 0 and below count as locked.
				bool unlocked = unlockTime >= 1;
				triggered = LevelIsUnlocked == unlocked;
				break;
			case GameProgressRequirementType.ShamrockCount:
				var worldMap = TypeRegistry.Resolve<IWorldMapManager>();
				if(worldMap != null) {
					int shamrocks = worldMap.GetRegionCollectedShamrockCount(RegionName);
					// Zero collected always fails, even when ShamrockCount is 0.
					triggered = shamrocks > 0 && shamrocks >= ShamrockCount;
				}
				break;
			case GameProgressRequirementType.UnlockedChapter:
				bool isUnlocked = SuperLuckyRecordManager.Instance.IsChapterUnlocked(ChapterName);
				triggered = ChapterIsUnlocked == isUnlocked;
				break;
			case GameProgressRequirementType.ShamrockPercentage:
				var regionWorldMap = TypeRegistry.Resolve<IWorldMapManager>();
				if(regionWorldMap != null) {
					// Compared against the raw 0-100 ShamrockPercentage, so the region progress is
					// read as a percentage.
					triggered = regionWorldMap.GetRegionShamrockCompletedProgress(RegionName) >= ShamrockPercentage;
				}
				break;
			case GameProgressRequirementType.CollectedShamrock:
				triggered = TrinketRewardManager.HasCollected(CollectionStatusType);
				break;
			case GameProgressRequirementType.CompleteLevel:
				SuperLuckyRecordManager.LevelInfo level = SuperLuckyRecordManager.Instance.GetOrCreateLevelInfo(LevelSceneName);
				if(level != null && level.LevelStats != null) {
					bool wasLevelComplete = level.LevelStats.WasLevelComplete();
					triggered = wasLevelComplete == LevelIsComplete;
				}
				break;
			case GameProgressRequirementType.TotalGameShamrockPercentage:
				var gameWorldMap = TypeRegistry.Resolve<IWorldMapManager>();
				if(gameWorldMap != null) {
					// Example: 45 of 180 collected gives 0.25, which meets a ShamrockPercentage of
					// 25. A total of zero makes the ratio NaN or infinity rather than throwing.
					triggered = ((float)gameWorldMap.GetGameCollectedShamrockCount() / (float)gameWorldMap.GetGameTotalShamrockCount()) >= (ShamrockPercentage/100f);
				}
				break;
			default:
				break;
			}

			return triggered;
		}

		/// <summary>
		/// Every requirement must pass; an empty set passes, but outside play mode the result is
		/// always false.
		/// </summary>
		public static bool AreAllPrerequisitesComplete(IEnumerable<GameProgressRequirement> requirements) {
			if(!UnityEngine.Application.isPlaying)
				return false;
			foreach(GameProgressRequirement requirement in requirements) {
				if(!requirement.IsRequirementComplete())
					return false;
			}
			return true; //turns out all requirements were complete, so this whole set is true.
		}

	}
}
