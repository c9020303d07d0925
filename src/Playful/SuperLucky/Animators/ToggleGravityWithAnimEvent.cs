/*
 * Switches a Rigidbody between falling under gravity and being kinematic: EnableGravity sets
 * gravity on and kinematic off, DisableGravity does the reverse, and with no Rigidbody assigned
 * both do nothing.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Animators
{
	using LT;

    public class ToggleGravityWithAnimEvent : MonoBehaviour {
    	[FormerlySerializedAs("rigidbody")][SerializeField] private Rigidbody _rigidBody;

    	void SetGravity( bool gravity ){
    		if( _rigidBody != null ){
    			_rigidBody.useGravity = gravity;
    			_rigidBody.isKinematic = !gravity;
    		}
    	}

    	void EnableGravity() { SetGravity(true); }
    	void DisableGravity(){ SetGravity(false); }
    }
}
