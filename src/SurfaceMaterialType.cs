/// <summary>
/// What a surface is made of, for the sounds of things hitting it.
/// </summary>
public enum SurfaceMaterialType
{
	Default
}
