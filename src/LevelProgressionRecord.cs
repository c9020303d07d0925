using Playful.SuperLucky.Records;

/// <summary>
/// A level's progress as the older level-info screens read it, over the level's record stats: the
/// primary collectable is the coin, and unique items are the ids the level has collected.
/// </summary>
public class LevelProgressionRecord
{
    private readonly SuperLuckyLevelStats _stats;

    public LevelProgressionRecord(SuperLuckyLevelStats stats)
    {
        _stats = stats;
    }

    public int MaximumCollectedPrimary
    {
        get { return _stats.TotalCoins.GetIntValue(); }
    }

    public bool HasCollectedItem(string id)
    {
        return _stats.HasCollectedItem(id);
    }
}
