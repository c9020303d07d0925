/*
 * Deactivates its game object once Duration seconds have passed since it was last enabled.
 * Enabling it again restarts the timer.
 */
using UnityEngine;

public class DisableAfterTimerOnEnable : MonoBehaviour
{
	public float Duration = 3;
	float _timerEnd;

	void OnEnable ()
	{
		_timerEnd = Time.time + Duration;
	}

	void Update ()
	{
		if (Time.time > _timerEnd) {

			gameObject.SetActive (false);
		}
	}
}
