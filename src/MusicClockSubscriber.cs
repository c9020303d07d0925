using Playful.SuperLucky.Gameplay;
using Playful.Unity.Audio;
using UnityEngine;

/// <summary>
/// Lines game timing up with the music's beat, at the tempo the audio engine last reported (the
/// engine's 60 bpm baseline while no music has reported one).
/// </summary>
public static class MusicClockSubscriber
{
	/// <summary>
	/// Seconds in one beat of the given type. Example: at 120 bpm a full beat is 0.5 s and a
	/// quarter beat 0.125 s.
	/// </summary>
	public static float BeatDuration(BeatType beatType = BeatType.Full)
	{
		float tempo = PlayfulAudioEngine.Instance != null && PlayfulAudioEngine.Instance.CurrentTempoBPM > 0f
			? PlayfulAudioEngine.Instance.CurrentTempoBPM
			: PlayfulAudioEngine.GlobalBaselineTempoBPM;
		return 60f / tempo * beatType.GetScale();
	}

	/// <summary>
	/// The beat time closest to the given time, beats counted from time zero.
	/// </summary>
	public static float TimeToNearestBeat(float time, BeatType beatType = BeatType.Full)
	{
		float beat = BeatDuration(beatType);
		return Mathf.Round(time / beat) * beat;
	}

	/// <summary>
	/// The whole number of beats closest to the given duration. Example: at 60 bpm, 2.4 s becomes
	/// 2 s.
	/// </summary>
	public static float DurationToNearestBeat(float duration, BeatType beatType = BeatType.Full)
	{
		float beat = BeatDuration(beatType);
		return Mathf.Round(duration / beat) * beat;
	}
}
