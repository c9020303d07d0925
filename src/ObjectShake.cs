using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shakes its object in place. DoShake shakes every enabled ObjectShake at once for the given
/// seconds, with Amplitude as the largest offset.
/// </summary>
public class ObjectShake : MonoBehaviour
{
	private static readonly List<ObjectShake> _active = new List<ObjectShake>();

	public float Amplitude = 0.05f;

	private Vector3 _restPosition;
	private float _shakeEndTime;
	private bool _shaking;

	public static void DoShake(float duration)
	{
		foreach (ObjectShake shake in _active.ToArray())
		{
			shake.Shake(duration);
		}
	}

	public void Shake(float duration)
	{
		if (!_shaking)
		{
			_restPosition = transform.localPosition;
			_shaking = true;
		}
		_shakeEndTime = Mathf.Max(_shakeEndTime, Time.time + duration);
	}

	private void OnEnable()
	{
		_active.Add(this);
	}

	private void OnDisable()
	{
		_active.Remove(this);
		StopShaking();
	}

	private void Update()
	{
		if (!_shaking)
		{
			return;
		}

		if (Time.time >= _shakeEndTime)
		{
			StopShaking();
			return;
		}

		transform.localPosition = _restPosition + Random.insideUnitSphere * Amplitude;
	}

	private void StopShaking()
	{
		if (_shaking)
		{
			transform.localPosition = _restPosition;
			_shaking = false;
		}
	}
}
