using System.Collections.Generic;
using Playful.Unity.Events;
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.EditorHelpers;

/// <summary>
/// Used to make collisions be disregarded between a specific set of objects. If your collider cannot be assigned to the same IgnoreCollision system in the level, you may be able to change the second collider to another (this should fix cases of resizing an entire collider on one object so that outward-moving or rotating colliders collide with the main player, but so that the other still pass over it, for example.
/// </summary>
public class IgnoreCollision : MonoBehaviour {
	[SharedTrigger(VisualLinkType.Trigger, true)]
	public string _ignoreCollisionTrigger;
	[SharedTrigger(VisualLinkType.Trigger, true)]
	public string _respectCollisionTrigger;
	
	public List<GameObject> ToIgnore = new List<GameObject>();
	private bool _ignoresCollision = true;

	[SerializeField]
	private bool _ignoresCollisionOnStart = true;

	void Start() {
		// The listeners run regardless of ToIgnore, so changing the list later takes effect on the
		// next trigger.
		SharedTrigger.Listen(this, TurnOffCollsion, _ignoreCollisionTrigger);
		SharedTrigger.Listen(this, TurnOnCollsion, _respectCollisionTrigger);

		// If set, the default of ignoring collision is applied at Start; otherwise colliders
		// collide until a trigger fires.
		if(_ignoresCollisionOnStart) {
			RespectCollision();
		}
	}

	void TurnOnCollsion() {
		_ignoresCollision = false;
		RespectCollision();
	}

	void TurnOffCollsion() {
		_ignoresCollision = true;
		RespectCollision();
	}

	void RespectCollision() {
		// Colliders are gathered on each call, so colliders added since Start are included.
		var colliders = GetComponentsInChildren<Collider>();

		// Loop through all the objects that should have their collisions ignored
		for(int iIgnoreObject=0; iIgnoreObject < ToIgnore.Count; ++iIgnoreObject) {
			var ignoreObject = ToIgnore[iIgnoreObject];
			
			if(ignoreObject == null){
				continue;
			}
			
			// Loop through the colliders on all these objects
			var ignoreColliders = ignoreObject.GetComponentsInChildren<Collider>();

			for(int iColliderOne=0; iColliderOne < colliders.Length; ++iColliderOne)	 {
				for(int iColliderTwo=0; iColliderTwo < ignoreColliders.Length; ++iColliderTwo)
				 {
					var one = colliders[iColliderOne];
					var two = ignoreColliders[iColliderTwo];
					// A collider in both hierarchies is skipped, so it is never paired with
					// itself.
					if(one == two) {
						continue;
					}
					// Applied for every pair, so the cost grows as colliders here times colliders
					// in each ignored object.
					Physics.IgnoreCollision(one, two, _ignoresCollision);
				}
			}
		}
	}
}
