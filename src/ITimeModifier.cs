/// <summary>
/// A hold on the game's time scale added through TimeController. It stops counting once it is no
/// longer valid (its owner is gone or its condition no longer holds).
/// </summary>
public interface ITimeModifier
{
    bool IsValid { get; }

    float Factor { get; }

    int Priority { get; }
}
