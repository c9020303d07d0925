using UnityEngine;

/// <summary>
/// Base of the components that change how an NPC reacts (targeting, damage responses, ...); they
/// listen on the NPC's local events.
/// </summary>
public abstract class NPCModifier : Element
{
    private NPCElement _npc;

    public NPCElement NPC
    {
        get
        {
            if (_npc == null)
                _npc = GetComponentInParent<NPCElement>();
            return _npc;
        }
    }
}
