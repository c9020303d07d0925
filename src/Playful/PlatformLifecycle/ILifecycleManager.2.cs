namespace Playful.PlatformLifecycle
{
    /// <summary>
    /// Suspend and quit events carry no data; resume and resource changes carry typed arguments.
    /// </summary>
    public interface ILifecycleManager
    {
        event System.EventHandler OnSuspend;
        event System.EventHandler<ResumeEventArgs> OnResume;
        event System.EventHandler<OnResourceAvailabilityChangedEventArgs> OnResourceAvailabilityChanged;
        event System.EventHandler OnWantsToQuit;

        bool InBackground();
        bool IsSuspended();
    }
}
