/*
 * Sets the attached camera's orthographic size to Screen.height divided by the aspect ratio, which
 * is height squared over width; at 1920x1080 that is 1080 * 1080 / 1920 = 607.5.
 */
using UnityEngine;

namespace Playful.SuperLucky.Camera
{
    [ExecuteInEditMode]
    public class OrthographicSizer : MonoBehaviour
    {
        private UnityEngine.Camera _camera;

        void Start()
        {
            _camera = GetComponent<UnityEngine.Camera>();
        }

        private void OnGUI()
        {
            float assumedRatio = (float) Screen.width / (float) Screen.height;
            _camera.orthographicSize = Screen.height / assumedRatio;
        }
    }
}
