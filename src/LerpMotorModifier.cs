using UnityEngine;

/// <summary>
/// Turns an object to a target rotation over a duration, after its motor has moved it each frame,
/// then removes itself. Applying a new one replaces the one still running.
/// </summary>
public class LerpMotorModifier : MonoBehaviour
{
	private Quaternion _from;
	private Quaternion _to;
	private float _duration;
	private float _elapsed;

	public static LerpMotorModifier ApplyTo(GameObject target, Quaternion rotation, float duration)
	{
		LerpMotorModifier modifier = target.GetComponent<LerpMotorModifier>();
		if (modifier == null)
		{
			modifier = target.AddComponent<LerpMotorModifier>();
		}
		modifier._from = target.transform.rotation;
		modifier._to = rotation;
		modifier._duration = duration;
		modifier._elapsed = 0f;
		if (duration <= 0f)
		{
			target.transform.rotation = rotation;
			Destroy(modifier);
		}
		return modifier;
	}

	private void LateUpdate()
	{
		_elapsed += Time.deltaTime;
		float t = Mathf.Clamp01(_elapsed / _duration);
		transform.rotation = Quaternion.Slerp(_from, _to, t);
		if (t >= 1f)
		{
			Destroy(this);
		}
	}
}
