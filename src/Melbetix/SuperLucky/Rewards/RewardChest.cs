using System.Collections.Generic;
using Playful.SuperLucky.Gsfu;
using Playful.Unity.Debug;
using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.Rewards
{
    /// <summary>
    /// Holds one reward or chest name and resolves it through GsfuDataSerializer when prepared;
    /// OpenChest relies on PrepareChest having run first.
    /// </summary>
    public class RewardChest : MonoBehaviour
    {
        [Tooltip("Must be set to the TierName of the matching type in the spreadsheet")]
        public string Reward;
        private GsfuDataSerializer.RewardChestInfo _rewardChestInfo;
        private GsfuDataSerializer.RewardItemInfo _rewardItemInfo;
        public int RewardCount = 1;
        // Use this for initialization


        void Start()
        {
            // An empty Reward leaves the chest unprepared so a spawner can call PrepareChest later
            // with its own values.
            if (!string.IsNullOrEmpty(Reward))
                this.PrepareChest();
        }

        public void PrepareChest(string reward = null, int rewardCount = 1)
        {
            // A null reward keeps the serialized Reward and RewardCount, so rewardCount is ignored
            // unless a reward name is also passed.
            if (reward != null)
            {
                this.Reward = reward;
                this.RewardCount = rewardCount;
            }

            GsfuDataSerializer instance = GsfuDataSerializer.Instance;

            // Names ending in "Chest" resolve to a loot table and everything else to a single
            // item, so only one of the two info fields is filled per call.
            if (Reward.EndsWith("Chest"))
            {
                this._rewardChestInfo = instance.GetChestInfoFromName(Reward);
            }
            else
            {
                this._rewardItemInfo = instance.GetRewardInfoFromName(Reward);
            }
        }

        /// <summary>
        /// This method opens the chest, instantiates the prefab of its reward and dispenses the reward.
        /// </summary>
        public GameObject OpenChest()
        {
            GsfuDataSerializer instance = GsfuDataSerializer.Instance;
            GsfuDataSerializer.RewardItemInfo rewardInfo = this._rewardItemInfo;
            int count = this.RewardCount;

            // A chest overrides the item and count with one drawn from its loot table.
            if (this._rewardChestInfo != null)
            {
                //Check the loot table for this chest to see what reward should be added.
                GsfuDataSerializer.PerChestItemInfo perChestItemInfo = this.DecideReward();
                rewardInfo = instance.GetRewardInfoFromName(perChestItemInfo.RewardItemName);
                count = perChestItemInfo.Count;

            }

            bool isPlaceholder = false;
            // The prefab is looked up by the item's position in RewardIndex, so RewardIndex and
            // RewardPrefabs must stay in the same order.
            int rewardIndex = instance.RewardIndex.IndexOf(rewardInfo);

            GameObject prefab = null;

            if (rewardIndex >= 0 && rewardIndex < instance.RewardPrefabs.Count)
            {
                prefab = instance.RewardPrefabs[rewardIndex];
            }

            // An index out of range or an empty slot falls back to the shared placeholder prefab.
            if (prefab == null)
            {
                prefab = instance.PlaceholderRewardPrefab;
                isPlaceholder = true;
            }

            GameObject rewardObject = Instantiate(prefab);

            // The placeholder has no reward baked in, so its item, present ID and label text are
            // filled in here.
            if (isPlaceholder)
            {
                rewardObject.GetComponent<RewardItem>().Info = this._rewardItemInfo;
                rewardObject.GetComponent<PresentRewardController>().PresentID = rewardInfo.ItemName;
                rewardObject.GetComponentInChildren<TextMeshPro>().text = rewardInfo.ItemName;
            }

            rewardObject.GetComponent<RewardItem>().DispenseReward(count);

            return rewardObject;
        }

        /// <summary>
        /// This method parses the chest information and determines a weighted lottery from which a prize should be given to the player.
        /// </summary>
        private GsfuDataSerializer.PerChestItemInfo DecideReward()
        {
            //Create a list of items that have what it takes to be opened.
            List<GsfuDataSerializer.PerChestItemInfo> itemInfos = new List<GsfuDataSerializer.PerChestItemInfo>();
            //We also keep track of the total weights of all possible prizes in order to create a random range for the lottery.
            int totalWeights = 0;

            for (int i = 0; i < this._rewardChestInfo.ChestLootTable.Count; i++)
            {
                //Make sure we should be able to add the item to our lottery.
                if (AddRewardToLottery(this._rewardChestInfo.ChestLootTable[i].RewardItemName))
                {
                    itemInfos.Add(this._rewardChestInfo.ChestLootTable[i]);
                    totalWeights += this._rewardChestInfo.ChestLootTable[i].DropWeight;
                }
            }

            // Random.Range on ints excludes the upper bound, so randPos runs from 0 to
            // totalWeights - 1; with no entries it is 0.
            var randPos = UnityEngine.Random.Range(0, totalWeights);
            var currentPos = 0;

            for (int i = 0; i < itemInfos.Count; i++)
            {
                currentPos += itemInfos[i].DropWeight;
                // Running sum of weights: with weights 2 and 3, randPos 0 to 2 picks the first
                // entry and 3 to 4 the second.
                if (currentPos >= randPos)
                {
                    return itemInfos[i];
                }
            }

            DebugPlayful.LogError("Reward undecided, lottery failed");
            return default(GsfuDataSerializer.PerChestItemInfo);
        }

        private bool AddRewardToLottery(string rewardName)
        {
            throw new System.NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
        }
    }
}
