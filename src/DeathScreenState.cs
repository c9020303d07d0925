/// <summary>
/// What the death screen shows; Hidden is zero, the state it starts in.
/// </summary>
public enum DeathScreenState
{
    Hidden,
    Dying,
    Reloading,
    ShowingLives,
    ShowingLivesLost,
    ShowingDefeat
}
