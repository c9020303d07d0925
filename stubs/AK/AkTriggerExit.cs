// Stand-in for Wwise's AkTriggerExit: raises its delegate when a collider leaves the object's trigger.
public class AkTriggerExit : AkTriggerBase
{
}
