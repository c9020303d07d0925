using UnityEngine;

/// <summary>
/// Eases this object back onto its parent's origin.
/// </summary>
public class LerpToParent : MonoBehaviour
{
	public float Speed = 10f;

	private void LateUpdate()
	{
		transform.localPosition = Vector3.Lerp(transform.localPosition, Vector3.zero, Mathf.Clamp01(Speed * Time.deltaTime));
	}
}
