/*
 * Makes the NPC jump by _jumpHeight whenever a burrow interaction of type Dive reaches it; other
 * burrow interaction types are ignored.
 */
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers
{
    public class NpcJumpOnBurrowModifier : NPCModifier
    {
        [SerializeField]
        private float _jumpHeight = 1;

        private void Start()
        {
            Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowInteraction);
        }

        private void OnBurrowInteraction(BurrowInteractionEvent e)
        {
            if (e.Type == BurrowInteractionType.Dive)
            {
                NPC.Jump(_jumpHeight);
            }
        }
    }
}
