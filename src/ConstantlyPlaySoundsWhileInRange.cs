using Playful.Unity.Audio;
using UnityEngine;

/// <summary>
/// Posts SoundEvent on this object again and again, every Interval seconds, while the main camera
/// (where the game hears from) is within Range. Disabling the component stops the repeats.
/// </summary>
public class ConstantlyPlaySoundsWhileInRange : MonoBehaviour
{
	public string SoundEvent;
	public float Range = 15f;
	public float Interval = 2f;

	private float _nextPlayTime;

	void OnEnable()
	{
		_nextPlayTime = Time.time;
	}

	void Update()
	{
		UnityEngine.Camera listener = UnityEngine.Camera.main;
		if (listener == null || Time.time < _nextPlayTime)
		{
			return;
		}

		if ((listener.transform.position - transform.position).sqrMagnitude <= Range * Range)
		{
			PlayfulAudio.PostEventAttached(SoundEvent, transform);
			_nextPlayTime = Time.time + Interval;
		}
	}
}
