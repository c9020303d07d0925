using Playful.Unity.Events;

/// <summary>
/// Base of the level objects that step in time with the music: every bar of the music is a major
/// tick.
/// </summary>
public class ClockworkReceiver : Element
{
    protected virtual void Start()
    {
        GlobalEvents.Node.RegisterEventHandler("ON_MUSIC_BAR", DoMajorTick);
    }

    protected virtual void OnDestroy()
    {
        if (GlobalEvents.HasInstance)
        {
            GlobalEvents.Node.RemoveEventHandler("ON_MUSIC_BAR", DoMajorTick);
        }
    }

    protected virtual void DoMajorTick()
    {
    }
}
