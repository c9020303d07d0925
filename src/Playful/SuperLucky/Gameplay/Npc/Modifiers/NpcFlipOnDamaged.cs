/*
 * Flips the NPC for each damage response that passes the mask filter of NpcDamageResponse, using
 * the damage event's DeathDuration as the flip length.
 */
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers
{
    public class NpcFlipOnDamaged : NpcDamageResponse
    {
        protected override void DamageResponseHandler(HealthStateChangeEvent e)
        {
            if (e.DamageInteractionEvent != null)
            {
                NPC.Flip(e.DamageInteractionEvent.DeathDuration);
            }
            else
            {
                NPC.Flip(1);
            }
        }
    }
}
