/// <summary>
/// How many frames each kind of repeated DelayedWork is spread over (its step).
/// </summary>
public static class FPSTargets
{
    public const int NPC = 2;
}
