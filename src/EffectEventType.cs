/// <summary>
/// Game events whose effect an EffectOverride can replace.
/// </summary>
public enum EffectEventType
{
	TailSwipe
}
