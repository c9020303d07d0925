/// <summary>
/// Sent on an NPC's local events when a knockback ends by landing on the ground.
/// </summary>
public class NPCKnockbackImpactEvent
{
    public NPCElement NPC { get; private set; }

    public NPCKnockbackImpactEvent(NPCElement npc)
    {
        NPC = npc;
    }
}
