/*
 * Base class that counts recurring music events and sends a trigger after a set number of them,
 * optionally repeating. Subclasses supply the event registration, the send, and the start and
 * retrigger counts. Start only flags a reset, and the first Update performs it. The reset either
 * listens for the optional start trigger or begins counting at once. OnDestroy removes the music
 * handler.
 */
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Audio {

	public abstract class SendTriggerOnMusicEvent : Element
	{
		[Tooltip("The event to wait for before starting to listen to sync with music.")]
		[SerializeField, Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)] 
		private string _optionalWaitToStartTriggerName;
		private bool _listeningForEvents;
		private int _eventsWaited;
		private bool _waitingToRetrigger;
		/// <summary>
		/// Set in Start and cleared by the first Update, so Reset runs once, from Update rather
		/// than from Start.
		/// </summary>
		private bool _performReset = false;

		protected void Start () {
			_performReset = true;
		}

		protected virtual void RegisterMusicEventHandler () {}
		protected virtual void RemoveMusicEventHandler () {}
		protected virtual void SendMusicEvent () {}
		protected virtual int GetEventsToWaitToStart () { return 0; }
		protected virtual int GetEventsToWaitToRetrigger () { return 0; }

		protected void Reset ()
		{
			if (!string.IsNullOrEmpty (_optionalWaitToStartTriggerName)) {
				SharedTrigger.Listen (this, StartListeningForEvents, _optionalWaitToStartTriggerName);
			} else {
				StartListeningForEvents ();
			}
		}

		protected void StartListeningForEvents ()
		{
			// Calling this again restarts the count; the handler is still registered only once.
			_eventsWaited = 0;
			_waitingToRetrigger = false;

			if (!_listeningForEvents) {
				// One event is counted right away, after registering. A start wait of 0 therefore
				// fires immediately, and a wait of 1 fires on the first real event.
				RegisterMusicEventHandler ();
				_listeningForEvents = true;
				OnMusicEvent ();
			}
		}

		protected void StopListeningForEvents ()
		{
			if (_listeningForEvents) {
				RemoveMusicEventHandler ();
				_listeningForEvents = false;
			}
		}

		protected void OnMusicEvent ()
		{
			bool sendEvent = false;

			if (_waitingToRetrigger) {
				// After a send the count restarts at 1, so a retrigger count of N fires on every
				// Nth event.
				sendEvent = _eventsWaited >= GetEventsToWaitToRetrigger ();
			} else {
				sendEvent = _eventsWaited >= GetEventsToWaitToStart ();
			}

			_eventsWaited++;

			if (sendEvent) {
				SendMusicEvent ();

				if (GetEventsToWaitToRetrigger () <= 0) {
					// A retrigger count of 0 or less makes this a one-shot: the handler is removed
					// after the first send.
					StopListeningForEvents ();
				} else {
					_waitingToRetrigger = true;
					_eventsWaited = 1;
				}
			}
		}

        protected virtual void OnDrawGizmos()
        {
            if (!string.IsNullOrEmpty(_optionalWaitToStartTriggerName))
            {
                VisualLinkManager.DrawInputTrigger(_optionalWaitToStartTriggerName, this);
            }
        }

        protected void Update()
        {
            if (_performReset)
            {
                Reset();
                _performReset = false;
            }
        }

        protected void OnDestroy()
        {
            StopListeningForEvents();
        }
	}
}
