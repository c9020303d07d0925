/// <summary>
/// Something updated by its owner (a UIBook) rather than by the engine's Update.
/// </summary>
public interface IManualUpdate
{
    void ManualUpdate();
}
