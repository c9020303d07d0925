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
		// Slerp from identity, so a ratio of 0 gives identity, 1 copies the target and 0.5 gives
		// half its rotation; it does not blend from the current rotation. A missing target
		// disables the script.
		if(_targetTransform != null) transform.rotation = Quaternion.Slerp(Quaternion.identity, _targetTransform.rotation, _ratio);
		else this.enabled = false;
	}
}
