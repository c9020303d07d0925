/// <summary>
/// The kinds of surface a SurfaceModifier can mark; each has its own SurfaceSettings.
/// </summary>
public enum SurfaceType
{
	Normal,
	Muddy,
	Autoburrow
}
