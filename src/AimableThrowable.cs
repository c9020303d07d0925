using UnityEngine;

/// <summary>
/// A carried object thrown at an aimed spot; it names the player's voice effects for near and far
/// throws (empty to use the default throw voice).
/// </summary>
public class AimableThrowable : MonoBehaviour
{
	public string PlayerVoxEffectThrowNear;
	public string PlayerVoxEffectThrowFar;
}
