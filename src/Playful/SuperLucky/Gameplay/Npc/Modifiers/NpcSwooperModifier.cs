/*
 * Uses the assigned Animator, or the first one in the children, and sets its "FrontBack" bool when
 * FrontBackSwoop is on.
 */
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers {
	public class NpcSwooperModifier : MonoBehaviour {

        public Animator animator;
        public bool FrontBackSwoop;
	    // Use this for initialization
	    void Start () {

            if (animator == null) {
                animator = GetComponentInChildren<Animator>();
            }

            if (animator != null && FrontBackSwoop) {
                animator.SetBool("FrontBack", true);
            }
	    }
	
    }
}
