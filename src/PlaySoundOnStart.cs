using Playful.Unity.Audio;
using UnityEngine;

/// <summary>
/// Posts Sound on this object when it starts, with PitchShift handed to the sound as the
/// "PitchShift" RTPC just before.
/// </summary>
public class PlaySoundOnStart : MonoBehaviour
{
	/// <summary>
	/// While set, nothing plays on start, and PlayEffectOnEnable does not spawn either (set while a
	/// diorama loads).
	/// </summary>
	public static bool _HACK_LOADING_DIORAMA;

	public string Sound;

	public float PitchShift;

	void Start()
	{
		if (_HACK_LOADING_DIORAMA || string.IsNullOrEmpty(Sound))
		{
			return;
		}
		PlayfulAudio.SetRTPC("PitchShift", PitchShift, gameObject);
		PlayfulAudio.PostEventAttached(Sound, transform);
	}
}
