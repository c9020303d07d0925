using Playful.Unity.Audio.Wwise;
using UnityEngine;

namespace Playful.Unity.Audio
{
	public static class AudioGameObjectExtensions
	{
		/// <summary>
		/// The id the sound engine knows this object by, registering the object on first use.
		/// </summary>
		public static int GetAudioInstanceID(this GameObject go)
		{
			int id = PlayfulAudioEngineWwise.GetAudioIdForGameObject(go);
			return id != 0 ? id : PlayfulAudioEngineWwise.RegisterGameObjectForAudio(go);
		}
	}
}
