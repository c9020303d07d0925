/// <summary>
/// Reads a SurfaceSettings.SurfaceMask by SurfaceType.
/// </summary>
public static class SurfaceMaskExtensions
{
	public static bool Contains(this SurfaceSettings.SurfaceMask mask, SurfaceType type)
	{
		return ((int)mask & (1 << (int)type)) != 0;
	}
}
