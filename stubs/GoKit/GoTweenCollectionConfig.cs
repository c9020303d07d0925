// Stand-in for GoKit's GoTweenCollectionConfig: settings of a chain of tweens.
public class GoTweenCollectionConfig
{
    public GoUpdateType propertyUpdateType = GoUpdateType.Update;
}
