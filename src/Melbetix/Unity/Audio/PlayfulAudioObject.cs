/*
 * Plays one event on a pooled or standalone object and releases it afterwards. PlayAndDestroy
 * chains release after any finish callback, stores the play ID from the shared audio call, and
 * treats zero as nothing playing. Release removes the object from a parent's duplicate-count
 * monitor and returns it through the engine, which pools or destroys it.
 */
using UnityEngine;
using System;

namespace Playful.Unity.Audio
{
	public class PlayfulAudioObject : MonoBehaviour
	{
		uint _playID;
		string _eventName;
		public Action OnFinish;
		public bool EnvironmentAware;

		public string EventName
		{
			get { return _eventName; }
		}

		public void Reset ()
		{
			OnFinish = null;
			_playID = 0;
		}

		public uint PlayAndDestroy (string eventName)
		{
			if (OnFinish != null) {
				Action prevOnFinish = OnFinish;
				// Capturing the earlier callback keeps it running before release.
				OnFinish = () => {
					prevOnFinish ();
					DestroyMe ();
				};
			} else {
				OnFinish = () => {
					DestroyMe ();
				};
			}
			_eventName = eventName;
			PostEventOn (eventName);
			// A zero ID means nothing started, so release happens at once.
			if (_playID == 0)
				DestroyMe ();
			return _playID;
		}
		public void StopAndDestroy (float duration = 0)
		{
			Stop (duration);
			DestroyMe ();
		}

		public void Stop (float fadeDuration = 0f)
		{
			if (_playID != 0) {
				PlayfulAudio.Stop (_playID, fadeDuration);
				_playID = 0;
			}
		}
		public void StopAll ()
		{
			if (_playID != 0) {
				PlayfulAudio.StopAll (gameObject);
				_playID = 0;
			}
		}


		public bool IsActive ()
		{
			return _playID != 0;
		}

		uint PostEventOn (string eventName)
		{
			_playID = PlayfulAudio.PlayfulAudioObjectCall (eventName, transform, OnFinish);
			return _playID;
		}

		void DestroyMe ()
		{
			// Unity's overloaded null check is true once destroyed, so release is skipped.
			if (this == null || gameObject == null)
				return;

			if (transform.parent != null) {
				PlayfulAudioObjectMonitor monitor = transform.parent.GetComponent<PlayfulAudioObjectMonitor>();
				if (monitor != null)
					monitor.UntrackPlayfulAudioObject(_eventName, this);
			}
			if (PlayfulAudioEngine.Instance != null) {
				PlayfulAudioEngine.Instance.ReturnToPool (this);
			}
		}

		void OnDestroy ()
		{
			Stop(0);
		}

		public void Initialize ()
		{
			if (PlayfulAudioEngine.Instance != null) {
				PlayfulAudioEngine.Instance.Initialize (this);
			}
		}
	}
}
