/*
 * Copies the camera manager object's position, rotation or both onto this object in LateUpdate, so
 * camera movement done in this frame's Update calls is already applied. The camera object is
 * looked up lazily and retried each frame until CameraManager.Instance exists.
 */
using Playful.SuperLucky.Camera;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Context
{
    public class SetTransformToCamera : MonoBehaviour
    {
        private GameObject _camera;

        /// <summary>
        /// Each flag enables its own copy; with both off the object is left unchanged.
        /// </summary>
        [SerializeField]
        private bool _setPosition = true;
        [SerializeField]
        private bool _setRotation = true;

        private void LateUpdate()
        {
            if (_camera == null && CameraManager.Instance != null)
            {
                _camera = CameraManager.Instance.gameObject;
            }
            
            if (_camera != null)
            {
                if (_setPosition)
                {
                    transform.position = _camera.transform.position;
                }

                if (_setRotation)
                {
                    transform.rotation = _camera.transform.rotation;
                }
            }
        }
    }
}
