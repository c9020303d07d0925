using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks a surface: its type, extra mask bits, what it is made of, a drift it gives to whatever
/// stands on it, and settings that add to the shared defaults of its type.
/// </summary>
public class SurfaceModifier : MonoBehaviour
{
	public enum MudSpraySettings
	{
		NormalSpray,
		NoSpray
	}

	private static readonly Dictionary<SurfaceType, SurfaceSettings> _defaultSettings = new Dictionary<SurfaceType, SurfaceSettings>();

	public SurfaceType Type = SurfaceType.Normal;
	public SurfaceSettings.SurfaceMask SurfaceMask;
	public MudSpraySettings MudSprayModifier = MudSpraySettings.NormalSpray;
	public SurfaceMaterialType MaterialType = SurfaceMaterialType.Default;

	/// <summary>
	/// Local-space movement per second given to things standing on this surface.
	/// </summary>
	public Vector3 DeltaPerSecond;

	public bool IsWalkingWall;
	public bool IsDamaging;
	public bool DoesTransmitVelocity;
	public bool PreventSlide;
	public bool IsHot;
	public float JumpMultiplier = 1f;
	public float SpeedMultiplier = 1f;
	public float AccelerationMultiplier = 1f;
	public float Bounciness;

	/// <summary>
	/// The shared settings of a surface type: Muddy ground can be burrowed, Autoburrow ground
	/// burrows the player by itself.
	/// </summary>
	public static SurfaceSettings GetSurfaceSettings(SurfaceType type)
	{
		if (!_defaultSettings.TryGetValue(type, out var settings))
		{
			settings = new SurfaceSettings { Type = type };
			if (type == SurfaceType.Muddy)
			{
				settings.Mask = SurfaceSettings.SurfaceMask.BurrowableSurface;
			}
			else if (type == SurfaceType.Autoburrow)
			{
				settings.Mask = SurfaceSettings.SurfaceMask.BurrowableSurface | SurfaceSettings.SurfaceMask.AutoburrowSurface;
			}
			_defaultSettings[type] = settings;
		}
		return settings;
	}

	/// <summary>
	/// The defaults of this surface's type with this modifier's own settings added.
	/// </summary>
	public SurfaceSettings CombinedSettings
	{
		get
		{
			SurfaceSettings combined = GetSurfaceSettings(Type).Clone();
			combined.Mask |= SurfaceMask;
			combined.IsWalkingWall |= IsWalkingWall;
			combined.IsDamaging |= IsDamaging;
			combined.DoesTransmitVelocity |= DoesTransmitVelocity;
			combined.AllowSlide &= !PreventSlide;
			combined.IsHot |= IsHot;
			combined.JumpMultiplier *= JumpMultiplier;
			combined.SpeedMultiplier *= SpeedMultiplier;
			combined.AccelerationMultiplier *= AccelerationMultiplier;
			combined.Bounciness = Mathf.Max(combined.Bounciness, Bounciness);
			return combined;
		}
	}

	public SurfaceSettings GetSurfaceSettings()
	{
		return CombinedSettings;
	}

	public bool IsBurrowable()
	{
		return (CombinedSettings.Mask & SurfaceSettings.SurfaceMask.BurrowableSurface) != 0;
	}
}
