using UnityEngine;

/// <summary>
/// Attach this to an object to have it move to the position of a called transform, loses this script on arrival 
/// </summary>
public class MoveToTransform : MonoBehaviour {
	private Transform _targetTransform;
	private float _speed;

	//Called from another script to setup a move, required!
	public void Setup(Transform target, float duration) {
		_targetTransform = target;
		// Speed is fixed here from the distance at setup, so a target that moves later changes the
		// arrival time. A duration of zero gives infinite speed.
		_speed = Vector3.Distance(_targetTransform.position, transform.position) / duration;
	}

	void LateUpdate() {
		float delta = Time.deltaTime * _speed;
		
		Vector3 toTarget = _targetTransform.position - transform.position;
		// Clamp the step to the remaining distance so the object never overshoots.
		if (toTarget.sqrMagnitude < delta*delta){
			delta = toTarget.magnitude;
		}

		transform.position += toTarget.normalized * delta;
		// On arrival the object is parented to the target and snapped onto it, then only this
		// component is removed.
		if (Vector3.Distance(_targetTransform.position, transform.position) < 0.01f) {
			transform.parent = _targetTransform;
			transform.localPosition = Vector3.zero;
			Destroy(this);
		}
	}
}
