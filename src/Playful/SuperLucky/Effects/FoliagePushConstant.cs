using UnityEngine;

namespace Playful.SuperLucky.Effects
{
	// These structs are used to describe a wave past through foliage.
	// Used by components within any foliage implementation.
	// They are structs so that they may structured most similarly to the definitions in
	// the material texture map buffer.
	#region Data Structures

	/// <summary>
	/// Describes a push by a permanent force
	/// </summary>
	public struct FoliagePushConstant
	{
		/// <summary>
		/// Being a struct, this is copied on assignment, so changes to a copy do not reach the
		/// stored push.
		/// </summary>
		public Vector3 Position; // Origin
		public float Size; // XZ extent

		/// <summary>
		/// Intensity multiplies the push strength; zero leaves the foliage unpushed.
		/// </summary>
		public float Intensity; // Multiplier strength
		public float Distance; // Falloff distance from center in pixels
		public Vector3 Velocity; // Direction vector 
		// if you do this in a custom shader pass the input and output vectors through
		// the material to shader constants instead of from a texture map, there is only
		// one set of waves and constants wherease for textures map each object of the foliage type
		// must have its own push data texture
	}
	#endregion
}
