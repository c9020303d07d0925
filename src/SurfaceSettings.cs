using System;

/// <summary>
/// How a surface treats a character standing on it. Each SurfaceType has shared defaults
/// (SurfaceModifier.GetSurfaceSettings); a SurfaceModifier combines them with its own.
/// </summary>
[Serializable]
public class SurfaceSettings
{
	/// <summary>
	/// One bit per SurfaceType (1 &lt;&lt; type).
	/// </summary>
	[Flags]
	public enum SurfaceMask
	{
		None = 0,
		BurrowableSurface = 1 << SurfaceType.Muddy,
		AutoburrowSurface = 1 << SurfaceType.Autoburrow
	}

	public SurfaceType Type;
	public SurfaceMask Mask;
	public bool AllowSlide = true;
	public bool IsWalkingWall;
	public bool DoesTransmitVelocity;
	public bool IsDamaging;
	public float JumpMultiplier = 1f;
	public float SpeedMultiplier = 1f;

	/// <summary>
	/// How much grip the surface gives to changes of speed: 1 is full grip, 0.5 and below slides.
	/// </summary>
	public float AccelerationMultiplier = 1f;

	/// <summary>
	/// Landing speed given back as a bounce; above 1 the surface bounces however softly it is landed on.
	/// </summary>
	public float Bounciness;

	public bool IsHot;

	public SurfaceSettings Clone()
	{
		return (SurfaceSettings)MemberwiseClone();
	}
}
