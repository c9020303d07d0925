/*
 * Holds an NPC in place, facing its starting direction, by aiming its waypoint one unit along its
 * initial forward and driving the motor at zero speed.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Gameplay.Npc.Controllers {

    public class NpcIdleController : NPCControllerElement {
        Vector3 _initialForward;

        private void Start() {
            _initialForward = transform.forward;
        }

        public override void DoUpdate(float deltaTime) {
            NPC.Waypoint = transform.position + _initialForward;
            NPC.SetTargetSpeed(0f);
            NPC.ApplyMotor(deltaTime);
        }
    }
}
