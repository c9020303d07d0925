/// <summary>
/// The life state of an NPCElement: Idle while it acts normally, Stunned while knocked out, then Dying and Dead.
/// </summary>
public enum NPCState
{
    Idle,
    Stunned,
    Dying,
    Dead
}
