/*
 * Points this object's Canvas at the HUD camera once GameConfiguration reports that all scenes are
 * loaded, or hides the canvas when no CameraManager exists. The event is subscribed and
 * unsubscribed under the same Canvas check, so the two calls stay paired.
 */
using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.SuperLucky.Camera
{
    public class SetCanvasToHUDCamera : MonoBehaviour
    {
        private Canvas _targetCanvas;

        void Awake()
        {
            _targetCanvas = GetComponent<Canvas>();
            if (_targetCanvas != null)
            {
                GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
            }
        }

        void OnDestroy()
        {
            if (_targetCanvas != null)
            {
                GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
            }
        }

        void OnAllScenesLoaded()
        {
            if (CameraManager.Instance != null)
            {
                _targetCanvas.worldCamera = CameraManager.Instance.HudCamera.GetComponent<UnityEngine.Camera>();
                _targetCanvas.enabled = true;
            }
            else
            {
                // Without a CameraManager the canvas is hidden rather than left without a camera.
                _targetCanvas.enabled = false;
            }
        }
    }
}
