/// <summary>
/// Event carrying the moving platform that starts travelling toward its end.
/// </summary>
public class PlatformMovingRiseEvent
{
    public PlatformMovingRiseEvent(PlatformMoving platform)
    {
        Platform = platform;
    }
    
    public PlatformMoving Platform { get; private set; }
}
