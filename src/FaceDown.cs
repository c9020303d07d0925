using UnityEngine;
using Playful.SuperLucky.Camera;

/// <summary>
/// Something with a FaceDown script will always face down,
/// no matter how the object moves, rotates, etc.
/// </summary>
public class FaceDown : MonoBehaviour {
	void LateUpdate () {
		// A fixed world rotation of 90 degrees about X points local forward straight down;
		// LateUpdate overrides any animation or parent rotation.
		transform.rotation = Quaternion.AngleAxis(90.0f, Vector3.right);
	}
}
