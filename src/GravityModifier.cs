using UnityEngine;

/// <summary>
/// Scales the gravity of this object's Rigidbody: 1 is normal gravity, 0 none. The body's own
/// gravity is turned off and the scaled gravity is applied each physics step instead.
/// </summary>
public class GravityModifier : MonoBehaviour
{
	public float Modifier = 1f;

	private Rigidbody _body;

	private void Awake()
	{
		_body = GetComponent<Rigidbody>();
	}

	private void FixedUpdate()
	{
		if (_body == null || _body.isKinematic)
		{
			return;
		}

		_body.useGravity = false;
		_body.AddForce(Physics.gravity * Modifier, ForceMode.Acceleration);
	}
}
