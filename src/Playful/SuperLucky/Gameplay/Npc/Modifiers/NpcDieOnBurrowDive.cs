/*
 * Kills the NPC with a damage death when a burrow interaction comes from a player who is burrow
 * diving; any other burrow interaction is ignored.
 */
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers
{
    public class NpcDieOnBurrowDive : NPCModifier
    {
        private void Start()
        {
            Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowInteraction);
        }

        private void OnBurrowInteraction(BurrowInteractionEvent e)
        {
            if (e.Player != null && e.Player.IsBurrowDiving)
            {
                NPC.Die(DeathType.Damage, DamageType.Default);
            }
        }
    }
}
