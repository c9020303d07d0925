/*
 * Turns the engine's application-focus callbacks into the ILifecycleManager suspend and resume
 * events for desktop builds. The constructor creates a persistent GameObject carrying the nested
 * FocusBehaviour, which forwards each focus change to OnFocusedChanged. That method compares the
 * new focus flag with the stored one. It raises OnSuspend on a true-to-false change and OnResume,
 * with the time spent unfocused, on a false-to-true change. Losing focus counts as both
 * backgrounded and suspended, and OnWantsToQuit is raised only when DoOnWantsToQuit is called.
 */
using System;
using Playful.Unity.Utility;
using UnityEngine;

namespace Playful.PlatformLifecycle
{
    public class StandaloneLifecycleManager : ILifecycleManager
    {
        /// <summary>
        /// Each event starts with an empty handler, so raising it never meets a null delegate even
        /// when nothing has subscribed.
        /// </summary>
        public event EventHandler<OnResourceAvailabilityChangedEventArgs> OnResourceAvailabilityChanged = (a, b) => { };
        public event EventHandler<ResumeEventArgs> OnResume = (a, b) => { };
        public event EventHandler OnSuspend = (a, b) => { };

        // We always start with focus to the app, so we can just start it here. 
        private bool _currentFocusState = true;
        /// <summary>
        /// UTC time of the most recent focus loss, read on the next regain to compute
        /// SecondsSuspended; its default value is never read, because a resume needs a prior
        /// suspend that sets it.
        /// </summary>
        private DateTime _timeSuspended = new DateTime();

        // instanse of our keepalive monobehaviour
        private FocusBehaviour _focusBehaviourInstance;

        public StandaloneLifecycleManager()
        {
            var focusBehaviourObject = new GameObject("_FocusBehaviour");
            _focusBehaviourInstance = focusBehaviourObject.AddComponent<FocusBehaviour>();
            _focusBehaviourInstance.SetFocusChangedCallback(OnFocusedChanged);
            // Keeps the listener object alive across scene loads so focus changes keep reaching
            // this manager.
            UnityEngine.Object.DontDestroyOnLoad(focusBehaviourObject);
        }

        public event EventHandler OnWantsToQuit = (a, b) => { };

        public bool InBackground()
        {
            return !_currentFocusState;
        }

        public bool IsSuspended()
        {
            // On desktop there is no separate suspended state: losing focus counts as suspended.
            return InBackground();
        }

        /// <summary>
        /// Only real transitions raise events; a repeated true or false report leaves the state
        /// unchanged and raises nothing.
        /// </summary>
        private void OnFocusedChanged(bool state)
        {
            bool oldState = _currentFocusState;
            _currentFocusState = state;

            if (_currentFocusState)
            {
                if (oldState == false)
                {
                    // Example: focus lost and then regained 12.5 seconds later gives
                    // SecondsSuspended = 12.5.
                    float secondsSuspended = (float)(DateTime.UtcNow - _timeSuspended).TotalSeconds;
                    ResumeEventArgs args = new ResumeEventArgs() { SecondsSuspended = secondsSuspended };
                    OnResume(this, args);
                }
            }
            else
            {
                if (oldState == true)
                {
                    _timeSuspended = DateTime.UtcNow;
                    OnSuspend(this, new EventArgs());
                }
            }
        }

        public void DoOnWantsToQuit()
        {
            if (OnWantsToQuit != null)
                OnWantsToQuit(this, new EventArgs());
        }

        /// <summary>
        /// Receives Unity's OnApplicationFocus message, which only a MonoBehaviour gets, and hands
        /// it to the manager's callback.
        /// </summary>
        class FocusBehaviour : MonoBehaviour
        {
            public System.Action<bool> _focusChangedCallback;

            public void SetFocusChangedCallback(System.Action<bool> callback)
            {
                _focusChangedCallback = callback;
            }

            // called when the application gains focus or loses focus, but not on start
            void OnApplicationFocus(bool focus)
            {
                if (_focusChangedCallback != null)
                    _focusChangedCallback(focus);
            }
        }
    }
}
