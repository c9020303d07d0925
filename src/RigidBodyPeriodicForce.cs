/*
 * Applies the configured force and torque to the assigned Rigidbody once at start when
 * forceOnEnable is set, and skips a missing Rigidbody.
 */
using UnityEngine;

public class RigidBodyPeriodicForce : MonoBehaviour {
	public Rigidbody rb;
	public Vector3 force = new Vector3(0,0,0);
	public Vector3 torque = new Vector3(0,0,0);
	public bool forceOnEnable;

	// Use this for initialization
	void Start () {
		if (forceOnEnable) DoForce();
	}

	void DoForce() {
		if (rb != null) {
			rb.AddForce(force);
			rb.AddTorque(torque);
		}
	}
}
