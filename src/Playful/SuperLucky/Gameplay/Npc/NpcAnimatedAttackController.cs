/*
 * Drives a timed melee attack. DoUpdate falls back to passive behaviour when there is no target
 * and no post-attack wait. It triggers the attack animation when the target is within range and
 * off cooldown. During the wait, it turns toward the target. With the defaults, an attack at t=10
 * turns until 11.5 and allows the next attack at 13; between those times this method does nothing.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc {
    public class NpcAnimatedAttackController : NPCControllerElement {
        [SerializeField]
        private float _attackDistance = 8;

        [SerializeField]
        private float _attackCooldown = 3;
        private float _lastAttack;

	[SerializeField]
	private float _waitDurationAfterAttack = 1.5f;

	[SerializeField]
	private float _rotationSpeed = 360;

        private bool GetIsAttackOnCooldown() {
            // _lastAttack starts at zero, so an NPC that has never attacked is never on cooldown.
            return  _lastAttack > 0 && Time.time < _lastAttack + _attackCooldown;
        }

	private bool GetIsWaitingAfterAttack() {
		return _lastAttack > 0 && Time.time < _lastAttack + _waitDurationAfterAttack;
	}

        private void DoAttack() {
            _lastAttack = Time.time;

            NPC.Visual.TriggerAttack();
        }

        public override void DoUpdate(float deltaTime) {
	    if (NPC.Target == null && !GetIsWaitingAfterAttack() ) {
		UpdatePassive(deltaTime);
		return;
	    }
            
            if (GetIsAttackOnCooldown() == false && NPC.Target != null) {
                // Squared distances avoid a square root; the default range of 8 compares against
                // 64.
                if ((NPC.GetTargetPosition() - transform.position).sqrMagnitude < _attackDistance * _attackDistance) {
                    DoAttack();
		    return;
                }
            }

	    if(GetIsWaitingAfterAttack()) {
		var curTargetVector = NPC.GetTargetPosition() - transform.position;
		curTargetVector.y = 0;
		// A near-zero horizontal vector is skipped, because LookRotation needs a usable direction.
		if(curTargetVector.magnitude > 0.1f){
			NPC.transform.rotation = Quaternion.RotateTowards(NPC.transform.rotation, Quaternion.LookRotation(curTargetVector, Vector3.up), _rotationSpeed* Time.deltaTime);
		}
	    }
        }
    }
}
