/*
 * Holds reward, leveling, mission and chest tables as inspector lists, with lookups by name or
 * level. Instance returns the component registered in Awake, or instantiates the GsfuData prefab
 * from resources. Name lookups are linear scans using string.Compare, which is case-sensitive and
 * culture-aware, and they log an error and return an empty value on a miss. GetLevelForXpTotal
 * turns an XP total into a fractional level by interpolating between chart rows.
 */
using System;
using System.Collections.Generic;
using Playful.Unity.Debug;
using Playful.Unity.Storage;
using UnityEngine;

namespace Playful.SuperLucky.Gsfu
{
    public class GsfuDataSerializer : MonoBehaviour
    {
        private static GsfuDataSerializer _instance;

        [Tooltip("used for serializing constants for all possible rewards and their values, sync's with source control")]
        public List<RewardItemInfo> RewardIndex = new List<RewardItemInfo>();
        
        [Tooltip("holds all per-level xp req's / level rewards ")]
        public List<LevelingChartInfo> LevelingInfoList = new List<LevelingChartInfo>();
        
        public List<MissionRewardInfo> MissionRewardList = new List<MissionRewardInfo>();

        public List<RewardChestInfo> ChestList = new List<RewardChestInfo>();

        public List<GameObject> RewardPrefabs;
        public GameObject PlaceholderRewardPrefab;
        
        [Serializable]
        public struct LevelingChartInfoPrimitive
        {
            public int Level;
            public int XpNeeded;
            
            public string RewardItems;
        }

        [Serializable]
        public struct MissionRewardInfoPrimitive
        {
            public int Mission;
            public string GoldRewardItems;
            public string SilverRewardItems;
        }
        
        [Serializable]
        public class LevelingChartInfo
        {
            public LevelingChartInfoPrimitive LevelingChartPrimitives;

            public List<string> RewardItemList = new List<string>();
        }
        
        [Serializable]
        public class MissionRewardInfo
        {
            public MissionRewardInfoPrimitive MissionRewardPrimitives;
            
            public List<string> GoldRewardItemList = new List<string>();
            public List<string> SilverRewardItemList = new List<string>();
        }

        [Serializable]
        public class RewardChestInfo
        {
            [Tooltip("bronze, silver, gold, etc")]
            public string TierName;
            
            [Tooltip("drops rates and volumes of items for this tier")]
            public List<PerChestItemInfo> ChestLootTable = new List<PerChestItemInfo>();
        }
        
        [Serializable]
        public struct PerChestItemInfo
        {
            public string RewardItemName;
            
            [Tooltip("affects probability")]
            public int DropWeight;
            public int Count;
        }
        
        [Serializable]
        public struct RewardItemInfo
        {
            public string ItemName;
            public bool IsResource;  // affects crafting, hardcoded CSV column name in sheet
            
            // generic items
            public bool IsShard;  // used for construction, not consumed upon no-duplication, hardcoded CSV column name in sheet
            public int ShardsNeededToComplete;  // used for construction, not consumed on no-dep
            public string Rarity;  // used for construction, not consumed on no-dep
        }

        /// <summary>
        /// A miss returns a default struct: null name, false flags, zero shards.
        /// </summary>
        public RewardItemInfo GetRewardInfoFromName(string itemName)
        {
            for (int i = 0; i < RewardIndex.Count; ++i)
            {
                if (string.Compare(itemName, RewardIndex[i].ItemName) == 0)
                    return RewardIndex[i];
            }

            DebugPlayful.LogError("Reward by name " + itemName + " not found");
            return new RewardItemInfo();
        }

        /// <summary>
        /// A miss returns a fresh chest with null TierName and an empty loot table, which is not
        /// added to ChestList.
        /// </summary>
        public RewardChestInfo GetChestInfoFromName(string chestName)
        {
            for (int i = 0; i < ChestList.Count; ++i)
            {
                if (string.Compare(chestName, ChestList[i].TierName) == 0)
                    return ChestList[i];
            }

            DebugPlayful.LogError("Chest by name " + chestName + " not found");
            return new RewardChestInfo();

        }

        /// <summary>
        /// Levels are 1-based, so level 1 reads index 0; level 0 or above Count throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public LevelingChartInfo GetLevelInfo(int luckyLevel)
        {
            return LevelingInfoList[luckyLevel-1];
        }

        public float GetLevelForXpTotal(int xpTotal)
        {
            var prevLevelChart = new LevelingChartInfoPrimitive();
            for (int i = 0; i < LevelingInfoList.Count; ++i)
            {
                var chart = LevelingInfoList[i].LevelingChartPrimitives;
                // Rows are expected in order as levels 1, 2, 3 and so on; a mismatch is only
                // logged and the scan goes on.
                if (i + 1 != chart.Level)
                {
                    DebugPlayful.LogError("Unexpected level in spreadsheet data.  Expected level " + (i + 1) + " but level is set to " + chart.Level);
                }
                
                // Return any matching level within the level-chart.
                if (i > 0 && xpTotal >= prevLevelChart.XpNeeded && xpTotal < chart.XpNeeded)
                {
                    // With rows needing 0, 100 and 300 XP for levels 1 to 3, a total of 200
                    // matches at row 3 and returns 2 + (200-100)/(300-100) = 2.5.
                    return prevLevelChart.Level + ((float)(xpTotal - prevLevelChart.XpNeeded) / (float)(chart.XpNeeded - prevLevelChart.XpNeeded));
                }

                prevLevelChart = chart;
            }

            // For XP totals that reach or exceed the maximum in our level-chart.
            if (LevelingInfoList.Count > 0 && xpTotal >= prevLevelChart.XpNeeded)
            {
                // With the same rows, 500 XP returns 3, the last level.
                return prevLevelChart.Level;
            }

            // Reached for an empty list, or for a total below the previous row's XP at every step,
            // such as below the first row's requirement.
            DebugPlayful.LogError("Could not find a level in table for xp total of " + xpTotal);
            return 1.0f;
        }

        /// <summary>
        /// Replaces the first chest with the same TierName, otherwise appends, so unique tier names
        /// stay unique.
        /// </summary>
        public void AddOrReplaceChestInfo(RewardChestInfo chestInfo )
        {
            for (int i = 0; i < ChestList.Count; ++i)
            {
                if(string.Compare(chestInfo.TierName, ChestList[i].TierName) == 0)
                {
                    ChestList[i] = chestInfo;
                    return;
                }
            }
            ChestList.Add(chestInfo);
        }
        
        public static GsfuDataSerializer Instance
        {
            get
            {
                if (_instance != null) return _instance;
                
                // Instantiating the prefab runs its Awake, which sets _instance, so later calls
                // reuse that object.
                GameObject g = UnityEngine.Object.Instantiate(ResourceLoader.Load("Prefabs/GsfuData")) as GameObject;
                return g.GetComponent<GsfuDataSerializer>();
            }
            
            set { _instance = value; }
        }

        private void Awake()
        {
            _instance = this;
        }
    }
}
