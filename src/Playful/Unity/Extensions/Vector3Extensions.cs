using UnityEngine;

namespace Playful.Unity.Extensions
{
	public static class Vector3Extensions
	{
		/// <summary>
		/// Determines if this vector has a magnitude greater than our default min value.
		/// Faster than calling .normalized on a vector and just checking the result, which performs a square root test.
		/// Use for cheap trigger checks, like a min position change between frames, etc.
		/// </summary>
		public static bool ExceedsNominalMagnitude(this Vector3 vec) {
			// Compares squared length against 0.1, so the cutoff is a magnitude of about 0.316,
			// not 0.1.
			return vec.sqrMagnitude > 0.1f;
		}

		/// <summary>
		/// Resets the y value to zero. Used to determine a surface normal.
		/// </summary>
		public static Vector3 XzOnly(this Vector3 vec) {
			// Projects the vector onto the horizontal plane. The result can be zero length if the
			// input points straight up or down.
			return new Vector3(vec.x, 0f, vec.z);
		}
		
		/// <summary>
		/// Return a rounded version of this vector3
		/// </summary>
		public static Vector3 Rounded(this Vector3 vec) {
			// Mathf.Round rounds .5 to the nearest even number, so 2.5 becomes 2 and 3.5 becomes
			// 4.
			return new Vector3(
				Mathf.Round(vec.x),
				Mathf.Round(vec.y),
				Mathf.Round(vec.z)
			);
		}
	}
}
