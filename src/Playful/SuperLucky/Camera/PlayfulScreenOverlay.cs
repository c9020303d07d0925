using UnityEngine;

namespace Playful.SuperLucky.Camera
{
	/// <summary>
	/// A full-screen overlay drawn over a camera's image with its material, in OverlayColor at
	/// OverlayIntensity (0 shows nothing).
	/// </summary>
	public class PlayfulScreenOverlay : MonoBehaviour
	{
		public enum OverlayType
		{
			FadeOverlay,
			LoadingScreenOverlay
		}

		public OverlayType TypeOfOverlay;

		public Color OverlayColor = Color.black;

		public float OverlayIntensity;

		public Material OverlayMaterial { get; private set; }

		public void SetOverlayMaterial(Material material)
		{
			OverlayMaterial = material;
		}
	}
}
