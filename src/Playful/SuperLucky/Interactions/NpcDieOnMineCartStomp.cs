/*
 * Kills the NPC with a damage death when it gets a mine cart track event flagged as a stomp,
 * subscribing in Start through the NPC's own event hub.
 */
using Playful.SuperLucky.Gameplay.MineCartSystem;
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
    public class NpcDieOnMineCartStomp : NPCModifier
    {
        private void Start()
        {
            NPC.Events.RegisterEventHandler<MineCartTrackEvent>(OnMineCartStomp);
        }

        private void OnMineCartStomp(MineCartTrackEvent e)
        {
            if (e.IsMineCartStomp && NPC != null)
            {
                NPC.Die(DeathType.Damage, DamageType.Default);
            }
        }
    }
}
