/// <summary>
/// The session's tutorial state, kept in StaticData; choosing another save profile clears it.
/// </summary>
public class TutorialEvents
{
}
