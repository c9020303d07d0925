/*
 * Flips selected freeze constraints on the assigned Rigidbody: each enabled flag XORs its position
 * or rotation bit, so running the toggle twice restores the original constraints, and nothing
 * happens without a Rigidbody.
 */
using UnityEngine;

public class FreezeRigidBody : MonoBehaviour {
	public Rigidbody rb;
	public bool px;
	public bool py;
	public bool pz;
	public bool rx;
	public bool ry;
	public bool rz;

	private void ToggleRigidBodyParams() {
		if (rb != null) {
			if (px) rb.constraints ^= RigidbodyConstraints.FreezePositionX;
			if (py) rb.constraints ^= RigidbodyConstraints.FreezePositionY;
			if (pz) rb.constraints ^= RigidbodyConstraints.FreezePositionZ;
			if (rx) rb.constraints ^= RigidbodyConstraints.FreezeRotationX;
			if (ry) rb.constraints ^= RigidbodyConstraints.FreezeRotationY;
			if (rz) rb.constraints ^= RigidbodyConstraints.FreezeRotationZ;
		}
	}
}
