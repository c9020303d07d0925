/// <summary>
/// Sent on the global event node when the player reaches the end of the level.
/// </summary>
public class CompleteLevelEvent
{
}
