using UnityEngine;
using Playful.Unity.Config;
using Playful.SuperLucky.WorldMap;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Gameplay.Pickups;

/// <summary>
/// Sets an object count equal to the total number of keys received in this level.
/// </summary>
public partial class UISetObjectCountToKeyCount : MonoBehaviour
{
    /// <summary>
    /// Set the object count here...
    /// </summary>
    public UIObjectCount Count;

    /// <summary>
    /// Enable this to automatically pull values from the LevelProgressionRecord.
    /// </summary>
    public bool UseLevelData;

    /// <summary>
    /// Use enable to refresh as soon as we start up.
    /// </summary>
    void OnEnable()
    {
        // With UseLevelData set, Refresh runs in both OnEnable and Start, so the first enable
        // refreshes twice.
        if(UseLevelData)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Use Start to invalidate if we pull automatic data.
    /// </summary>
    void Start()
    {
        if(UseLevelData)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Given a progression record, determines how many keys the player has collected.
    /// </summary>
    /// <returns>The key count.</returns>
    public static int CalculateKeyCount(LevelProgressionRecord record)
    {
        // A missing record counts as zero keys collected.
        if (record == null)
        {
            return 0;
        }

        int keyCount = 0;
        // Key ids are the prefix plus an index from 0 up to SPECIAL_COIN_ITEMS_LENGTH - 1; with a
        // prefix of "k" and length 3 they are k0, k1, k2.
        for (int keyIdx = 0; keyIdx < WorldPickup.SPECIAL_COIN_ITEMS_LENGTH; keyIdx++)
        {
            string specialCoinItemId = WorldPickup.SPECIAL_COIN_ID_PREFIX + keyIdx;
            if (record.HasCollectedItem(specialCoinItemId))
            {
                keyCount++;
            }
        }

        return keyCount;
    }

    /// <summary>
    /// Given an identifier for a level name, looks up the number of keys we could possibly collect in this level.
    /// </summary>
    /// <param name="levelName">Level name.</param>
    public static int CalculateMaximumKeyCount(string levelName)
    {
        var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
        // Without a world map manager or level info the maximum is 0.
        if(worldMapManager == null)
        {
            return 0;
        }

        // To see how many keys we could possibly collect, we sum up key counts for all scenes
        // and all linked scenes.
        var info = worldMapManager.GetLevelInfo(levelName);
        if(info == null)
        {
            return 0;
        }

        var coinTallyData = StaticData.Get<CoinTallyData>();
        int totalKeys = 0;
        // The level's own scene counts first, then every linked scene is added.
        totalKeys += coinTallyData.Tally.GetKeyCountForScene(levelName);

        for(int i = 0; i < info.LinkedScenes.Count; i++)
        {
            totalKeys += coinTallyData.Tally.GetKeyCountForScene(info.LinkedScenes[i]);
        }

        return totalKeys;
    }

    /// <summary>
    /// Refreshes from the level being played and its record.
    /// </summary>
    public void Refresh()
    {
        SuperLuckyLevelStats stats = SuperLuckyRecordManager.Instance != null ? SuperLuckyRecordManager.Instance.LevelStats : null;
        Refresh(CheckpointManager.ActiveLevelName, stats != null ? new LevelProgressionRecord(stats) : null);
    }

    /// <summary>
    /// The main event. Given a record and level, attempts to update our count object accordingly. Fails silently if
    /// there is no count object assigned.
    /// </summary>
    /// <param name="levelName">Level name.</param>
    /// <param name="record">Record.</param>
    public void Refresh(string levelName, LevelProgressionRecord record)
    {
        // Both counts stay untouched when no count object is assigned.
        if (Count == null)
        {
            return;
        }

        Count.CurrentCount = CalculateKeyCount(record);
        Count.MaximumCount = CalculateMaximumKeyCount(levelName);
    }
}
