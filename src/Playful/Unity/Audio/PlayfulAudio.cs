using System;
using UnityEngine;

namespace Playful.Unity.Audio
{
	/// <summary>
	/// The game's entry point for sound: every call goes to the running PlayfulAudioEngine, and does
	/// nothing (returning 0 or false) while there is none.
	/// </summary>
	public static class PlayfulAudio
	{
		/// <summary>
		/// Raised by the engine once it is ready to play.
		/// </summary>
		public static Action OnAudioInit;

		static PlayfulAudioEngine Engine { get { return PlayfulAudioEngine.Instance; } }

		public static bool IsReady()
		{
			return Engine != null && Engine.IsReady();
		}

		public static bool IsAudioEvent(string eventName)
		{
			return Engine != null && Engine.IsAudioEvent(eventName);
		}

		/// <summary>
		/// Plays a sound that is not placed in the world, at the listener.
		/// </summary>
		public static uint PostEvent(string eventName, Action onFinish = null)
		{
			return Engine != null ? Engine.PlayEvent(eventName, onFinish) : 0;
		}

		public static uint PostEventAt(string eventName, Vector3 position, Action onFinish = null)
		{
			PlayfulAudioObject audioObject;
			return PostEventAt(eventName, position, out audioObject, onFinish);
		}

		public static uint PostEventAt(string eventName, Vector3 position, out PlayfulAudioObject audioObject, Action onFinish = null)
		{
			audioObject = null;
			return Engine != null ? Engine.PlayEventAt(eventName, position, out audioObject, onFinish) : 0;
		}

		/// <summary>
		/// Plays a sound that follows the given transform.
		/// </summary>
		public static uint PostEventAttached(string eventName, Transform parent, Action onFinish = null)
		{
			PlayfulAudioObject audioObject;
			return PostEventAttached(eventName, parent, out audioObject, onFinish);
		}

		public static uint PostEventAttached(string eventName, Transform parent, out PlayfulAudioObject audioObject, Action onFinish = null)
		{
			audioObject = null;
			return Engine != null ? Engine.PlayEventOn(eventName, parent, out audioObject, onFinish) : 0;
		}

		public static uint PlayfulAudioObjectCall(string eventName, Transform parent, Action onFinish)
		{
			return Engine != null ? Engine.PlayfulAudioObjectCall(eventName, parent, onFinish) : 0;
		}

		/// <summary>
		/// Without a game object the value is set for every object.
		/// </summary>
		public static uint SetRTPC(string valueName, float value, GameObject go = null)
		{
			return Engine != null ? Engine.SetRTPCValue(valueName, value, go) : 0;
		}

		public static void SetState(string stateGroup, string stateName)
		{
			if (Engine != null) Engine.SetState(stateGroup, stateName);
		}

		public static void Stop(uint id, float fadeDuration = 0f)
		{
			if (Engine != null) Engine.StopEvent(id, fadeDuration);
		}

		public static void StopAll(GameObject go)
		{
			if (Engine != null) Engine.StopAllOn(go);
		}

		public static void StopAll(float fadeDuration)
		{
			if (Engine != null) Engine.StopAllWithFade(fadeDuration);
		}

		public static float GetNormalizedMusicPlaybackTempo(float baselineBPM)
		{
			return Engine != null ? Engine.GetNormalizedMusicPlaybackTempo(baselineBPM) : 1f;
		}

		public static void RegisterListener(GameObject listener)
		{
			if (Engine != null) Engine.RegisterListener(listener);
		}
	}
}
