/*
 * Applies per-instance movement settings to sibling NPC components once at startup, then removes
 * itself.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc
{
    public class NpcMovementConfigurator : MonoBehaviour
    {
        [SerializeField] private bool _shouldTargetPlayer = true;
        [SerializeField] private bool _shouldUseWaypoints = true;
        private void Start()
        {
            // Nothing is configured without an NPCElement, but the component still destroys
            // itself.
            var npcElement = GetComponent<NPCElement>();
            if (npcElement != null)
            {
                var playerTarget = GetComponent<NPCTargetPlayerElement>();
                if (playerTarget != null)
                {
                    playerTarget.enabled = _shouldTargetPlayer;
                }
                var waypointController = GetComponent<NpcSplineWaypointController>();
                if (waypointController != null)
                {
                    waypointController.enabled = _shouldUseWaypoints;
                    if (_shouldUseWaypoints)
                    {
                        // Using waypoints also makes the waypoint controller the NPC's passive
                        // controller; turning waypoints off disables the controller without
                        // changing PassiveController.
                        npcElement.PassiveController = waypointController;
                    }
                }
            }
            // Destroys only this component, not the GameObject, once the settings are applied.
            Destroy(this);
        }
    }
}
