/// <summary>
/// Sent on an NPC's local events each time its State changes.
/// </summary>
public class NPCStateChangedEvent
{
    public NPCElement NPC { get; private set; }

    public NPCStateChangedEvent(NPCElement npc)
    {
        NPC = npc;
    }
}
