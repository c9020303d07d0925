using System;

namespace Playful.PlatformLifecycle
{
    /// <summary>
    /// Event args for when the memory resource on the device is lowering down. 
    /// Mainly aimed at iOS memory warnings. 
    /// </summary>
    public class OnResourceAvailabilityChangedEventArgs : EventArgs
    {
        /// <summary>
        /// When Constrained is true, this means that the resource is lowering down. 
        /// If it's false, it means the OnResourceAvailabilityChanged event was fired 
        /// because the device was freeing up memory again. 
        /// </summary>
        public bool Constrained { get; set; }
    }

    /// <summary>
    /// Extra parameters provided with the OnResume event. 
    /// </summary>
    public class ResumeEventArgs : EventArgs
    {
        /// <summary>
        /// How many seconds the application was in the background. 
        /// </summary>
        public float SecondsSuspended { get; set; }
    }

    /// <summary>
    /// Platform lifecycle events and state of the application.
    /// Suspend and quit events carry no data; resume and resource changes carry typed arguments.
    /// </summary>
    public interface ILifecycleManager
    {
        /// <summary>
        /// Called when the game has become suspended. In a mobile perspective, 
        /// this means that the game has been closed, but not killed. This means 
        /// that the game has been thrown into the background by, for example, 
        /// pressing the universal "home" button on the home. 
        /// </summary>
        event EventHandler OnSuspend;

        /// <summary>
        /// Called when the game resumes from a suspended state. This is the opposite
        /// of the OnSuspend event. 
        /// </summary>
        event EventHandler<ResumeEventArgs> OnResume;

        /// <summary>
        /// Called when the device is low on memory resources. In a mobile perspective, 
        /// this means that the device is trying to allocate some memory, but that it 
        /// may be difficult it might end up killing your app if it can't get a containing 
        /// enough memory to work with. If can thus be a good idea to subscribe to these 
        /// events and free up non-critical resources in a hurry when they are run. 
        /// </summary>
        event EventHandler<OnResourceAvailabilityChangedEventArgs> OnResourceAvailabilityChanged;

        /// <summary>
        /// If this return true, it means the the app is backgrounded and it may 
        /// get suspended at any time. 
        /// </summary>
        bool InBackground();

        /// <summary>
        /// If this returns true, the app is suspended. 
        /// </summary>
        bool IsSuspended();

        /// <summary>
        /// This event is fired before a quit operation is performed. 
        /// </summary>
        event EventHandler OnWantsToQuit;

    }
}
