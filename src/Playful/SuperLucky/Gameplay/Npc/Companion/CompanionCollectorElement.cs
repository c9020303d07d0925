namespace Playful.SuperLucky.Gameplay.Npc.Companion
{
    /// <summary>
    /// Marks the companion collider that collects pickups for the player.
    /// </summary>
    public class CompanionCollectorElement : Element
    {
    }
}
