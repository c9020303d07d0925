using UnityEngine;

namespace Playful.SuperLucky.Effects
{
	// These structs are used to describe a wave past through foliage.
	// Used by components within any foliage implementation.
	// They are structs so that they may structured most similarly to the definitions in
	// the material texture map buffer.
	#region Data Structures

	/// <summary>
	/// Describes a push by a permanent falloff (wave travel)
	/// </summary>
	public struct FoliagePushWave
	{
		/// <summary>
		/// Copied on assignment as a struct; write changes back to where the wave is stored.
		/// </summary>
		public Vector3 Position; // Origin
		public float Size; // XZ extent

		public float Intensity; // Multiplier strength
		/// <summary>
		/// Speed over Frequency gives the wavelength, e.g. 100 pixels per second at 2 waves per
		/// second is 50 pixels.
		/// </summary>
		public float Speed; // Wave travel speed in pixel/second
		public float Frequency; // Waves per second

		public float StartTime; // Wave time (sent to material as add)
		public float Distance; // Falloff distance from center in pixels
		// if you do this in a custom shader pass the input and output vectors through
		// the material to shader constants instead of from a texture map, there is only
		// one set of waves and constants wherease for textures map each object of the foliage type
		// must have its own push data texture
	}

	#endregion
}
