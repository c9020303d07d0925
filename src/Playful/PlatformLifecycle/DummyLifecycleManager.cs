/*
 * Implements ILifecycleManager with fixed answers: the app is never in the background or
 * suspended, and its four events are declared but never raised, so handlers added to them never
 * run.
 */
namespace Playful.PlatformLifecycle
{
    public class DummyLifecycleManager : ILifecycleManager
    {
        public event System.EventHandler<ResumeEventArgs> OnResume;
        public event System.EventHandler OnSuspend;
        public event System.EventHandler<OnResourceAvailabilityChangedEventArgs> OnResourceAvailabilityChanged;
        public event System.EventHandler OnWantsToQuit;

        public bool InBackground()
        {
            return false;
        }

        public bool IsSuspended()
        {
            return false;
        }
    }
}
