/*
 * Declares the collectible kinds and the world map manager contract. The contract loads a region
 * map, the world map or a single level, and each load is tagged with a LoadMapRequestOrigin. It
 * also answers queries for level, region and hub info and for shamrock totals, collected counts
 * and progress, each given per named region, for the current region and for the whole game.
 */
using System;
using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.Trinkets;

namespace Playful.SuperLucky.WorldMap
{
	/// <summary>
	/// Collectible kinds whose maximum counts are reported by GetMaximumCollectibleCount.
	/// </summary>
	public enum CollectibleType
	{
		Key,
		Present,
		Shamrock,
	}

	public interface IWorldMapManager
	{
		void LoadRegionMapLevel(string region, LoadMapRequestOrigin origin);
		void LoadWorldMapLevel(LoadMapRequestOrigin origin);
		void LoadLevel(string levelName, LoadMapRequestOrigin origin);
		Dictionary<string, RegionInfo> GetAllRegionInfos();
		/// <summary>
		/// Takes the name of a completed level and returns the name of the main level that follows
		/// it.
		/// </summary>
		string GetNextMainLevelName(string completedLevelName);
		string GetCurrentLevelDisplayName();
		string GetCurrentLevelId();
		string GetCurrentRegionId();
		string GetLatestHubScene();
		void UpdateHub(string sceneName);
		LevelInfo GetCurrentLevelInfo();
		LevelInfo GetCurrentRegionHubLevelInfo();
		LevelInfo GetLevelInfo(string levelName);
		bool IsCurrentLevelRegionHub();
		LevelInfo GetLevelInfoAt(int idx);
		int GetRegionTotalShamrockCount(string regionID);
		int GetCurrentRegionTotalShamrockCount();
		int GetRegionCollectedShamrockCount(string regionID);
		int GetCurrentRegionCollectedShamrockCount();
		int GetRegionShamrockCompletedProgress(string regionID);
		int GetCurrentRegionShamrockCompletedProgress();
		bool AreAllRegionShamrocksCollected(string regionID);
		bool AreAllCurrentRegionShamrocksCollected();
		int GetGameTotalShamrockCount();
		int GetGameCollectedShamrockCount();
		void CheckForShamrockRegionAchievementComplete(string regionID);
		int GetLevelCount();
		int GetMaximumCollectibleCount(CollectibleType type);
		/// <summary>
		/// Passes each level's metadata to the callback; the two flags let callers skip gate levels
		/// and story levels.
		/// </summary>
		void IterateOverLevelMetaData(Action<LevelMeta> iterFunc, bool excludeGates, bool excludeStorys);
		void IterateOverLevelInfo(Action<LevelInfo> iterFunc);
		LevelMeta LoadLevelMetaData(string levelName); //Starts a native load that returns an optional args instance to track it
		/// <summary>
		/// Reads metadata by level name, which is the same key that LoadLevelMetaData takes.
		/// </summary>
		LevelMeta GetCachedMetaData(string levelName);
		LevelInfo GetRegionHubLevel(string regionID);
	}
}
