using UnityEngine;

/// <summary>
/// Implementing this interface so that you may target an arbitrary object
/// </summary>
public interface ITargetable {
	/// <summary>
	/// The target of this object
	/// </summary>
	GameObject Target { get; set; }
	/// <summary>
	/// The source of this object (optional)
	/// </summary>
	GameObject Source { get; set; }
}

/// <summary>
/// A specific class for pointing targets at other objects
/// </summary>
public static class Targeting {
	/// <summary>
	/// Setup the targeting on the specified 'obj' with responding 'target' and optional 'source'.
	/// </summary>
	public static void Set(GameObject obj, GameObject target, GameObject source = null) {
		// Every ITargetable behaviour on the object gets the same target, and its source is
		// overwritten, set to null when none is given.
		var mb = obj.GetComponents<MonoBehaviour>();
		foreach (var behavior in mb) {
			if (behavior is ITargetable) {
				var targetable = (ITargetable)behavior;
				targetable.Target = target;
				targetable.Source = source;
			}
		}
	}
}
