/*
 * Kills the NPC on the same object with a kick death in Start, so adding this component makes it
 * die on its first frame.
 */
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers
{
    public class NpcDoDeath : MonoBehaviour
    {
        private NPCElement _npc;

        private void Start()
        {
            _npc = GetComponent<NPCElement>();
            if (_npc != null)
            {
                _npc.Die(DeathType.Kicked, DamageType.Default);
            }
        }
    }
}
