using UnityEngine;

/// <summary>
/// Lets a stomp landing nearby push this object's Rigidbody away: the push is the stomp's force
/// at the stomp and falls off to nothing at its radius.
/// </summary>
public class KnockBackOnStomp : MonoBehaviour
{
	public void DoKnockBack(Vector3 origin, float force, float radius)
	{
		Rigidbody body = GetComponent<Rigidbody>();
		if (body != null)
		{
			body.AddExplosionForce(force, origin, radius, 0f, ForceMode.Impulse);
		}
	}
}
