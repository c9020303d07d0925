// Stand-in for Wwise's AkTriggerEnter: raises its delegate when a collider enters the object's trigger.
public class AkTriggerEnter : AkTriggerBase
{
}
