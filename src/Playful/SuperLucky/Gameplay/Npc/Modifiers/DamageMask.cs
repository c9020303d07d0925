using Playful.SuperLucky.Interactions;

namespace Playful.SuperLucky.Gameplay.Npc.Modifiers
{
    /// <summary>
    /// Groups of DamageType flags for an NpcDamageResponse's DamageMask.
    /// </summary>
    public static class DamageMask
    {
        /// <summary>The player landing on the NPC: a stomp or a burrow dive into it.</summary>
        public const int PlayerSquish = (int)(DamageType.Stomped | DamageType.DiveIntoEnemy);

        /// <summary>The NPC being squished under something else.</summary>
        public const int NpcSquish = (int)DamageType.Squished;
    }
}
