/// <summary>
/// The time trial mode: a level's course of flags is run against the clock. Level objects that only
/// belong to the course (TimeTrialFlag) react only in this mode.
/// </summary>
public class TimeTrialModeController : GameModeController
{
}
