/// <summary>
/// Event carrying the moving platform whose fall warning has just started.
/// </summary>
public class PlatformMovingFallWarningEvent
{
    public PlatformMovingFallWarningEvent(PlatformMoving platform)
    {
        Platform = platform;
    }
    
    public PlatformMoving Platform { get; private set; }
}
