/// <summary>
/// Event payload holding a diorama name, set once at construction.
/// </summary>
public class DioramaLoadedEvent
{
    public DioramaLoadedEvent(string dioramaName)
    {
        DioramaName = dioramaName;
    }

    public string DioramaName { get; private set; }
}
