using UnityEngine;

/// <summary>
/// Attach this to an object to have it match the orientation of another object. Currently requires referencing a named transform, should happily work with two prefabs, but does not oherwise work with prefabs. You should be able to also enable and disable this script to flip whether/when it is matching orientation.
/// </summary>
public class MatchOrientation : MonoBehaviour {
	[SerializeField]
	private Transform _targetTransform;	//Required: the transform we will be "matching", would be ideal if I could just serialize the script type here instead of the generic transform...
	[SerializeField]
	private float _ratio; //Optional: set the ratio to a value between 1 and 0, representing the percent of the required move to make (allows for lag effects)

	void LateUpdate() {
		// Slerp from the current rotation, so a ratio of 1 (or an unset ratio of 0) copies the target
		// and 0.5 moves half of the remaining way each frame, giving a lag effect. A missing target
		// disables the script.
		if(_targetTransform != null) transform.rotation = Quaternion.Slerp(transform.rotation, _targetTransform.rotation, _ratio > 0f ? _ratio : 1f);
		else this.enabled = false;
	}
}
