/// <summary>
/// Game events whose sound a SoundOverride can replace.
/// </summary>
public enum SoundEventType
{
	TailSwipe
}
