using Playful.SuperLucky.Records;

public partial class UISpecialCollectable
{
    /// <summary>
    /// With CheckLevelData, reads from the level's record whether the collectable was collected;
    /// then shows ToActivate or ToDeactvate to match.
    /// </summary>
    public void Refresh()
    {
        if (CheckLevelData && SuperLuckyRecordManager.Instance != null && SuperLuckyRecordManager.Instance.LevelStats != null)
        {
            ShouldBeActive = SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem(CollectableName);
        }
        ForceState(ShouldBeActive);
    }
}
