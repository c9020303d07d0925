using Playful.Unity.Audio;
using UnityEngine;

/// <summary>
/// One flag of a time trial course. The flags are taken in order: Current is the one to reach next,
/// and collecting it makes the next flag current.
/// </summary>
public class TimeTrialFlag : MonoBehaviour
{
	public static TimeTrialFlag Current { get; private set; }

	[Tooltip("The flag that becomes current once this one is collected; none ends the course")]
	public TimeTrialFlag Next;

	[Tooltip("Whether this flag starts the course")]
	public bool IsFirst;

	public string CollectSound = "TimeTrial_Flag";

	public bool IsCollected { get; private set; }

	private void OnEnable()
	{
		if (IsFirst && !IsCollected)
		{
			Current = this;
		}
	}

	/// <summary>
	/// Collects the flag when it is the current one; the collect sound plays unless told not to.
	/// </summary>
	public void TriggerCollect(bool playSound = true)
	{
		if (Current != this || IsCollected)
		{
			return;
		}
		IsCollected = true;
		if (playSound)
		{
			PlayfulAudio.PostEventAt(CollectSound, transform.position);
		}
		Current = Next;
	}
}
