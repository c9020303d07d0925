// Stand-in for GoKit's GoUpdateType: which clock drives a tween.
public enum GoUpdateType
{
    Update,
    TimeScaleIndependentUpdate
}
