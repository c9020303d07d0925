/// <summary>
/// Sent on an NPC's local events when its Target is set, cleared or lost.
/// </summary>
public class NPCTargetChangedEvent
{
    public NPCElement NPC { get; private set; }

    public NPCTargetChangedEvent(NPCElement npc)
    {
        NPC = npc;
    }
}
