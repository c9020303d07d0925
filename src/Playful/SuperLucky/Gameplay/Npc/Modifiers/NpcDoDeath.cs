using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers
{
    public class NpcDoDeath : MonoBehaviour
    {
        private NPCElement _eNpc;

        private void Start()
        {
            // Kills the NPC on its first frame, so placing this component on an NPC makes it spawn
            // already dying.
            _eNpc = GetComponent<NPCElement>();
            if (_eNpc != null)
            {
                _eNpc.Die(DeathType.Kicked, DamageType.Default);
            }
        }
    }
}
