/*
 * Exposes the Camera on this object through a static Instance that is set in Start. Before any
 * Start runs, Instance is null, and if there are several of these, the one whose Start runs last
 * wins.
 */
using UnityEngine;

namespace Playful.SuperLucky.Camera
{
    public class UICamera : MonoBehaviour
    {
        private static UICamera _uiCamera;

        public static UICamera Instance
        {
            get { return _uiCamera; }
        }

        private UnityEngine.Camera _camera;
        public UnityEngine.Camera Camera
        {
            get { return _camera; }
        }

        private void Start()
        {
            _uiCamera = this;
            _camera = GetComponent<UnityEngine.Camera>();
        }
    }
}
