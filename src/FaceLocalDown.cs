/*
 * Every late update, rebuilds a rotation from the parent's current rotation and the local rotation
 * saved at Start. It turns that rotation about the local Axis by its angle from straight down,
 * trying both signs and keeping whichever points forward lower.
 */
using UnityEngine;

public class FaceLocalDown : MonoBehaviour
{
	void Start(){
		_baseRotation = transform.localRotation;
	}

	void LateUpdate(){
		var parentBase = transform.parent != null ? transform.parent.rotation : Quaternion.identity;
		var combinedRotation = parentBase * _baseRotation;

		var localForward = combinedRotation * Vector3.forward;

		var angleFromDown = Vector3.Angle(localForward, Vector3.down);
		var candidateA = combinedRotation * Quaternion.AngleAxis(angleFromDown, Axis);
		var candidateB = combinedRotation * Quaternion.AngleAxis(-angleFromDown, Axis);

		if ((candidateA * Vector3.forward).y < (candidateB * Vector3.forward).y){
			combinedRotation = candidateA;
		}
		else{
			combinedRotation = candidateB;
		}

		transform.rotation = combinedRotation;
	}

	public Vector3 Axis = Vector3.right;

	Quaternion _baseRotation;
}
