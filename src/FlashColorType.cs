/// <summary>
/// The shape of a FlashColorController flash over its duration.
/// </summary>
public enum FlashColorType
{
	/// <summary>Rises to full and falls back to off along a sine.</summary>
	SineOnOff,
	/// <summary>Starts full and falls back to off.</summary>
	InstantOnSineOff,
	/// <summary>Rises from off to full and stays there.</summary>
	FadeOn
}
