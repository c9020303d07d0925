/*
 * Render callbacks for a camera: when the manager requests a temp blit, the temp buffer is swapped
 * before rendering and blitted after.
 */
using UnityEngine;

namespace Playful.SuperLucky.Camera
{
	internal class CameraTempBufferBlit : MonoBehaviour
	{
		private void OnPreRender()
		{
			if (CameraManager.Instance != null && CameraManager.Instance.ShouldUseTempBlit)
			{
				CameraManager.Instance.SwapTempBuffer();
			}
		}

		private void OnPostRender()
		{
			if (CameraManager.Instance != null && CameraManager.Instance.ShouldUseTempBlit)
			{
				CameraManager.Instance.BlitTempBuffer();
			}
		}
	}
}
