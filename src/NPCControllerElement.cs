using UnityEngine;

/// <summary>
/// Base of an NPC's behaviour controllers. The NPCElement runs its ActiveController, or lacking one its
/// PassiveController, once a fixed step while it simulates and is not waiting.
/// </summary>
public abstract class NPCControllerElement : Element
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

    public abstract void DoUpdate(float deltaTime);

    /// <summary>
    /// Hands the step to the NPC's passive controller, for controllers that have nothing to do
    /// (no target); a passive controller never runs itself twice.
    /// </summary>
    protected void UpdatePassive(float deltaTime)
    {
        NPCControllerElement passive = NPC.PassiveController;
        if (passive != null && passive != this)
            passive.DoUpdate(deltaTime);
    }
}
