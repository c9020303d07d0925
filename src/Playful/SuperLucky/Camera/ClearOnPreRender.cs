/*
 * Just before its camera renders, points the active render target at that camera's texture and
 * clears colour and depth to a chosen colour. It then restores whichever render texture was active
 * before.
 */
using UnityEngine;

namespace Playful.SuperLucky.Camera {
	[RequireComponent(typeof(UnityEngine.Camera))]
	public class ClearOnPreRender : MonoBehaviour {
		private UnityEngine.Camera _myCamera;
		[SerializeField]
		private Color _clearColor = UnityEngine.Color.black;

		private void Awake() {
			_myCamera = GetComponent<UnityEngine.Camera>();
		}

		void OnPreRender() {
			var cachedRenderTexture = RenderTexture.active;
			RenderTexture.active = _myCamera.activeTexture;
			GL.Clear(true, true, _clearColor);
			RenderTexture.active = cachedRenderTexture;
		}
	}
}
