/*
 * Stores head look tuning values as inspector fields; it has no methods and runs no logic itself.
 */
using UnityEngine;

public class HeadLookSettings : MonoBehaviour
{
	public float MaximumRotation;
	public bool AllowZRotation;
	public bool UseLocalRotation;
	public bool UseEulerMask;
	public Vector3 EulerMask = Vector3.one;
	public float LinkRatio = 0.5f;
	public Transform LinkedTransform;
	public float LerpSpeed = 8f;
}
