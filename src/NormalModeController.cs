/// <summary>
/// The normal way of playing: the mode every level starts in unless another is forced.
/// </summary>
public class NormalModeController : GameModeController
{
}
