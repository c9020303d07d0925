/// <summary>
/// Sent on an NPC's local events when its wait runs out.
/// </summary>
public class NPCFinishedWaitingEvent
{
    public NPCElement NPC { get; private set; }

    public NPCFinishedWaitingEvent(NPCElement npc)
    {
        NPC = npc;
    }
}
