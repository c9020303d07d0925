/*
 * Holds the world map's level data and answers queries about levels, regions, metadata and
 * shamrock progress. EnsureLoaded runs once and fills several shared collections from the region
 * list: the region objects, their order, a flat list of every level in map order, a map from scene
 * to region, and a cache of level metas. Most public queries call EnsureLoaded first, and scene
 * names are matched without regard to case. Level names are turned into scene names by SceneName
 * before lookup. Load requests are passed on to GameHook, and UpdateHub records the latest hub for
 * region lookups.
 */
using System;
using System.Collections.Generic;
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.Unity.Config;
using UnityEngine;

namespace Playful.SuperLucky.WorldMap
{
    /// <summary>
    /// The world map's level data: the regions named by the Worlds region list, each with the
    /// LevelMeta assets of its Resources subfolder. Shamrock counts add up the levels of a region;
    /// collected ones are read from each level's record. Loaded on first use.
    /// </summary>
    public class WorldMapManager : IWorldMapManager
    {
        /// <summary>
        /// Resources.Load resolves this path relative to a Resources folder.
        /// </summary>
        public const string RegionListPath = LevelMeta.LevelMetaFolder + "Worlds";

        private readonly Dictionary<string, RegionInfo> _regions = new Dictionary<string, RegionInfo>();
        private readonly List<string> _regionOrder = new List<string>();
        private readonly List<LevelInfo> _allLevels = new List<LevelInfo>();
        /// <summary>
        /// Both maps ignore case, so "Level01" and "level01" find the same entry.
        /// </summary>
        private readonly Dictionary<string, string> _regionByScene = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, LevelMeta> _metaByScene = new Dictionary<string, LevelMeta>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds scenes whose meta failed to load, so GetCachedMetaData does not call
        /// Resources.Load again for them on every query.
        /// </summary>
        private readonly HashSet<string> _missingMeta = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private bool _loaded;
        /// <summary>
        /// Set only by UpdateHub, and null until it is first called.
        /// </summary>
        private string _latestHubScene;

        private void EnsureLoaded()
        {
            if (_loaded)
            {
                return;
            }
            // The flag is set before reading the list, so a missing or empty list is not read
            // again on later queries; the manager then stays empty.
            _loaded = true;
            RegionList regionList = Resources.Load<RegionList>(RegionListPath);
            if (regionList == null || regionList.Regions == null)
            {
                return;
            }
            foreach (string region in regionList.Regions)
            {
                // Skipping empty and duplicate names keeps each region once in _regionOrder, so
                // its levels are not counted twice in the game totals.
                if (string.IsNullOrEmpty(region) || _regions.ContainsKey(region))
                {
                    continue;
                }
                var info = new RegionInfo(region);
                _regions[region] = info;
                _regionOrder.Add(region);
                // _allLevels ends up ordered by region, then by level within the region;
                // GetNextMainLevelName and GetLevelInfoAt rely on this order.
                for (int i = 0; i < info.LevelInfoCount; ++i)
                {
                    LevelInfo level = info.GetLevelInfoAt(i);
                    _allLevels.Add(level);
                    if (!string.IsNullOrEmpty(level.Scene))
                    {
                        // When two regions list the same scene, the later region wins.
                        _regionByScene[level.Scene] = region;
                    }
                }
                // Metas are keyed by their own LevelInfo scene, and a later meta with the same
                // scene replaces an earlier one.
                foreach (LevelMeta meta in LevelMeta.LoadAllInSubDirectory(region))
                {
                    if (meta != null && meta.LevelInfo != null && !string.IsNullOrEmpty(meta.LevelInfo.Scene))
                    {
                        _metaByScene[meta.LevelInfo.Scene] = meta;
                    }
                }
            }
        }

        private static string SceneName(string levelName)
        {
            // Null and empty names come back unchanged instead of being parsed as a path.
            return string.IsNullOrEmpty(levelName) ? levelName : GameScenesInterface.GetSceneNameFromScenePath(levelName);
        }

        public void LoadRegionMapLevel(string region, LoadMapRequestOrigin origin)
        {
            // A null or unknown region has no hub, so nothing is loaded; nothing is loaded either
            // when there is no GameHook.
            LevelInfo hub = GetRegionHubLevel(region);
            if (hub != null && GameHook.Instance != null)
            {
                GameHook.Instance.LoadScene(hub.Scene, GameHook.LoadType.HubTransition);
            }
        }

        public void LoadWorldMapLevel(LoadMapRequestOrigin origin)
        {
            if (GameHook.Instance != null)
            {
                // The flag is true only for requests that come from game over.
                GameHook.Instance.LoadMetamap(origin == LoadMapRequestOrigin.GameOver);
            }
        }

        public void LoadLevel(string levelName, LoadMapRequestOrigin origin)
        {
            if (GameHook.Instance != null && !string.IsNullOrEmpty(levelName))
            {
                GameHook.Instance.LoadScene(levelName, GameHook.LoadType.Progress);
            }
        }

        public Dictionary<string, RegionInfo> GetAllRegionInfos()
        {
            EnsureLoaded();
            return _regions;
        }

        /// <summary>
        /// The first main level after the given one in map order, or null at the end.
        /// </summary>
        public string GetNextMainLevelName(string completedLevelName)
        {
            EnsureLoaded();
            string scene = SceneName(completedLevelName);
            // For example, with levels [A main, B side, C main] and "a" completed, index is 0, B
            // is skipped and C is returned. A name that is not found gives -1, which fails the
            // loop condition, so the method returns null.
            int index = _allLevels.FindIndex(l => string.Equals(l.Scene, scene, StringComparison.OrdinalIgnoreCase));
            for (int i = index + 1; index >= 0 && i < _allLevels.Count; ++i)
            {
                if (_allLevels[i].IsMain)
                {
                    return _allLevels[i].Scene;
                }
            }
            return null;
        }

        public string GetCurrentLevelDisplayName()
        {
            LevelInfo info = GetCurrentLevelInfo();
            // Falls back to the raw persistent level name when no info is known.
            return info != null ? info.GetLocalizedName() : GetCurrentLevelId();
        }

        public string GetCurrentLevelId()
        {
            return GameScenesInterface.PersistentLevelName;
        }

        /// <summary>
        /// The region of the current level, or of the latest hub when the current level belongs
        /// to none.
        /// </summary>
        public string GetCurrentRegionId()
        {
            EnsureLoaded();
            // The ?? guards against a null key, because Dictionary.TryGetValue throws on null.
            if (_regionByScene.TryGetValue(SceneName(GetCurrentLevelId()) ?? string.Empty, out string region))
            {
                return region;
            }
            // Used when the current scene, such as the metamap, belongs to no region.
            return _latestHubScene != null && _regionByScene.TryGetValue(_latestHubScene, out region) ? region : null;
        }

        public string GetLatestHubScene()
        {
            // Before any UpdateHub call, the metamap level counts as the hub.
            return _latestHubScene ?? GameHook.MetaMapLevel;
        }

        public void UpdateHub(string sceneName)
        {
            _latestHubScene = SceneName(sceneName);
        }

        public LevelInfo GetCurrentLevelInfo()
        {
            return GetLevelInfo(GetCurrentLevelId());
        }

        public LevelInfo GetCurrentRegionHubLevelInfo()
        {
            return GetRegionHubLevel(GetCurrentRegionId());
        }

        /// <summary>
        /// A level's info from its region, or from its own meta when it belongs to no region (the
        /// metamap).
        /// </summary>
        public LevelInfo GetLevelInfo(string levelName)
        {
            EnsureLoaded();
            // Regions are searched in list order and the first match wins; only then is the meta
            // cache used, which may load from Resources.
            foreach (string region in _regionOrder)
            {
                LevelInfo info = _regions[region].GetLevelInfo(levelName);
                if (info != null)
                {
                    return info;
                }
            }
            LevelMeta meta = GetCachedMetaData(levelName);
            return meta != null ? meta.LevelInfo : null;
        }

        public bool IsCurrentLevelRegionHub()
        {
            LevelInfo current = GetCurrentLevelInfo();
            // This compares references, so the current level must be the very LevelInfo object the
            // region returns as its hub.
            return current != null && current == GetCurrentRegionHubLevelInfo();
        }

        public LevelInfo GetLevelInfoAt(int idx)
        {
            EnsureLoaded();
            // An index out of range gives null instead of throwing.
            return idx >= 0 && idx < _allLevels.Count ? _allLevels[idx] : null;
        }

        private IEnumerable<LevelInfo> LevelsOf(string regionID)
        {
            EnsureLoaded();
            // A null or unknown region yields no levels, so every shamrock count for it is 0.
            if (regionID == null || !_regions.TryGetValue(regionID, out RegionInfo region))
            {
                yield break;
            }
            for (int i = 0; i < region.LevelInfoCount; ++i)
            {
                yield return region.GetLevelInfoAt(i);
            }
        }

        /// <summary>
        /// Shamrocks collected in a level, from its record, no more than the level holds. A shamrock
        /// counts once collected in this attempt or marked as ever collected in the level's permanent
        /// stats (the mark that a fresh attempt does not clear).
        /// </summary>
        private static int CollectedShamrocks(LevelInfo level)
        {
            if (SuperLuckyRecordManager.Instance == null || string.IsNullOrEmpty(level.Scene))
            {
                return 0;
            }
            SuperLuckyLevelStats stats = SuperLuckyRecordManager.Instance.GetLevelStats(level.Scene);
            int count = 0;
            foreach (string key in TrinketRewardManager.ShamrockKeys)
            {
                // A key counts once whether one source or both mark it.
                if (stats.HasCollectedItem(key) || stats.GetPermanentIntStat(key) != 0)
                {
                    count++;
                }
            }
            // The count is capped at the level's own shamrock count; for example, 4 marked keys in
            // a level that holds 3 give 3.
            return Mathf.Min(count, level.NumberOfShamrocksInLevel);
        }

        public int GetRegionTotalShamrockCount(string regionID)
        {
            int total = 0;
            foreach (LevelInfo level in LevelsOf(regionID))
            {
                total += level.NumberOfShamrocksInLevel;
            }
            return total;
        }

        public int GetCurrentRegionTotalShamrockCount()
        {
            return GetRegionTotalShamrockCount(GetCurrentRegionId());
        }

        public int GetRegionCollectedShamrockCount(string regionID)
        {
            int collected = 0;
            foreach (LevelInfo level in LevelsOf(regionID))
            {
                collected += CollectedShamrocks(level);
            }
            return collected;
        }

        public int GetCurrentRegionCollectedShamrockCount()
        {
            return GetRegionCollectedShamrockCount(GetCurrentRegionId());
        }

        /// <summary>
        /// Collected over total as a whole percentage.
        /// </summary>
        public int GetRegionShamrockCompletedProgress(string regionID)
        {
            // For a null or unknown region both counts are 0.
            return AchievementTable.ProgressFromRatio(GetRegionCollectedShamrockCount(regionID), GetRegionTotalShamrockCount(regionID));
        }

        public int GetCurrentRegionShamrockCompletedProgress()
        {
            return GetRegionShamrockCompletedProgress(GetCurrentRegionId());
        }

        public bool AreAllRegionShamrocksCollected(string regionID)
        {
            int total = GetRegionTotalShamrockCount(regionID);
            // Requiring total > 0 means a region with no shamrocks, or an unknown one, never
            // counts as complete, so it never unlocks an achievement.
            return total > 0 && GetRegionCollectedShamrockCount(regionID) >= total;
        }

        public bool AreAllCurrentRegionShamrocksCollected()
        {
            return AreAllRegionShamrocksCollected(GetCurrentRegionId());
        }

        public int GetGameTotalShamrockCount()
        {
            EnsureLoaded();
            int total = 0;
            foreach (string region in _regionOrder)
            {
                total += GetRegionTotalShamrockCount(region);
            }
            return total;
        }

        public int GetGameCollectedShamrockCount()
        {
            EnsureLoaded();
            int collected = 0;
            foreach (string region in _regionOrder)
            {
                collected += GetRegionCollectedShamrockCount(region);
            }
            return collected;
        }

        /// <summary>
        /// Once every shamrock of the region is collected, unlocks the achievement its hub level
        /// names.
        /// </summary>
        public void CheckForShamrockRegionAchievementComplete(string regionID)
        {
            LevelInfo hub = GetRegionHubLevel(regionID);
            // The default enum value means the hub names no achievement.
            if (hub == null || hub.AchievementToUnlockOnCompletion == default(AchievementTable.Achievements) || !AreAllRegionShamrocksCollected(regionID))
            {
                return;
            }
            // The handler is resolved on each call, and the unlock is skipped when none is
            // registered.
            var achievements = TypeRegistry.Resolve<IAchievementHandler>();
            if (achievements != null)
            {
                achievements.UnlockAchievement(AchievementTable.AchievementIdToString(hub.AchievementToUnlockOnCompletion));
            }
        }

        public int GetLevelCount()
        {
            EnsureLoaded();
            return _allLevels.Count;
        }

        public int GetMaximumCollectibleCount(CollectibleType type)
        {
            EnsureLoaded();
            int total = 0;
            switch (type)
            {
                // Keys are read from the LevelInfo of every region level.
                case CollectibleType.Key:
                    foreach (LevelInfo level in _allLevels)
                    {
                        total += level.Keys;
                    }
                    break;
                case CollectibleType.Present:
                    // Presents come from every cached meta, including those loaded on demand for
                    // scenes outside any region, so this total can grow after GetCachedMetaData
                    // calls.
                    foreach (LevelMeta meta in _metaByScene.Values)
                    {
                        total += meta.Presents.Count;
                    }
                    break;
                // Any other collectible type leaves the total at 0.
                case CollectibleType.Shamrock:
                    total = GetGameTotalShamrockCount();
                    break;
            }
            return total;
        }

        public void IterateOverLevelMetaData(Action<LevelMeta> iterFunc, bool excludeGates, bool excludeStorys)
        {
            EnsureLoaded();
            foreach (LevelInfo level in _allLevels)
            {
                // Levels are filtered before their meta is looked up, and levels without a meta
                // are skipped; the lookup may load a meta from Resources.
                if ((excludeGates && level.IsGate) || (excludeStorys && level.IsStory))
                {
                    continue;
                }
                LevelMeta meta = GetCachedMetaData(level.Scene);
                if (meta != null)
                {
                    iterFunc(meta);
                }
            }
        }

        public void IterateOverLevelInfo(Action<LevelInfo> iterFunc)
        {
            EnsureLoaded();
            foreach (LevelInfo level in _allLevels)
            {
                iterFunc(level);
            }
        }

        public LevelMeta LoadLevelMetaData(string levelName)
        {
            // Normalizing the name keeps the cache keys the same as those used by
            // GetCachedMetaData.
            string scene = SceneName(levelName);
            LevelMeta meta = LevelMeta.Load(scene);
            if (meta != null)
            {
                _metaByScene[scene] = meta;
            }
            else
            {
                // Recording the failure stops GetCachedMetaData from retrying this scene.
                _missingMeta.Add(scene);
            }
            return meta;
        }

        /// <summary>
        /// A level's meta from its region, loading it on its own (once) when no region holds it.
        /// </summary>
        public LevelMeta GetCachedMetaData(string levelName)
        {
            EnsureLoaded();
            if (string.IsNullOrEmpty(levelName))
            {
                return null;
            }
            string scene = SceneName(levelName);
            if (_metaByScene.TryGetValue(scene, out LevelMeta meta))
            {
                return meta;
            }
            // For example, a scene that is not in any region loads on the first call, is cached on
            // success, and is never retried after a failure.
            return _missingMeta.Contains(scene) ? null : LoadLevelMetaData(scene);
        }

        public LevelInfo GetRegionHubLevel(string regionID)
        {
            EnsureLoaded();
            return regionID != null && _regions.TryGetValue(regionID, out RegionInfo region) ? region.GetRegionHubLevel() : null;
        }
    }
}
