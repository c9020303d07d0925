using Playful.Unity.Audio;
using UnityEngine;

/// <summary>
/// Posts MoveSound on this object when it starts moving faster than MinimumSpeed, and StopSound
/// when it comes to rest again.
/// </summary>
public class PlaySoundsForMovement : MonoBehaviour
{
	public string MoveSound;
	public string StopSound;
	public float MinimumSpeed = 0.5f;

	private Vector3 _lastPosition;
	private bool _moving;

	void OnEnable()
	{
		_lastPosition = transform.position;
		_moving = false;
	}

	void Update()
	{
		if (Time.deltaTime <= 0f)
		{
			return;
		}
		float speed = (transform.position - _lastPosition).magnitude / Time.deltaTime;
		_lastPosition = transform.position;
		bool moving = speed > MinimumSpeed;
		if (moving != _moving)
		{
			_moving = moving;
			string sound = moving ? MoveSound : StopSound;
			if (!string.IsNullOrEmpty(sound))
			{
				PlayfulAudio.PostEventAttached(sound, transform);
			}
		}
	}
}
