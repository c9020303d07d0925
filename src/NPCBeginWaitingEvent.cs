/// <summary>
/// Sent on an NPC's local events when a wait starts from none.
/// </summary>
public class NPCBeginWaitingEvent
{
    public NPCElement NPC { get; private set; }

    public NPCBeginWaitingEvent(NPCElement npc)
    {
        NPC = npc;
    }
}
