namespace Playful.SuperLucky.Sequences
{
    /// <summary>
    /// The shared trigger that tells the new-costume toast to show: the costume screen sends it
    /// when its check finds newly unlocked costumes (UIScreenCostume.HasNewCostumeTriggerName).
    /// </summary>
    public static class NewCostumesAvailableToast
    {
        public const string NewCostumeAvailableToastTrigger = "has_new_costumes";
    }
}
