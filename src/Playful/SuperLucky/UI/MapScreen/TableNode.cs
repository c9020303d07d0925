/*
 * Holds a map table spot with a Cinemachine virtual camera, which is switched off on Awake, and an
 * origin transform.
 */
using Playful.Unity.Debug;
using UnityEngine;
using Playful.SuperLucky.Audio;
using Cinemachine;

namespace Playful.SuperLucky.Ui.MapScreen
{
    public class TableNode: MonoBehaviour
    {
        [SerializeField]
        protected CinemachineVirtualCamera _virtualCamera;

        [SerializeField, Tooltip("Optional, this is the actual transform that will be considered the origin of this Node")]
        private Transform _originLocator;


        public CinemachineVirtualCamera VirtualCamera { get { return _virtualCamera; } }
        /// <summary>
        /// Uses the object's own transform when no locator is assigned.
        /// </summary>
        public Transform OriginLocator { get { return _originLocator != null ? _originLocator : transform; } }

        private void Awake()
        {
            if (_virtualCamera == null)
            {
                DebugPlayful.LogError("TableNode::Awake _virtualCamera is null!");
                return;
            }

            // Keeps the camera from going live until it is activated again. A missing camera is
            // only logged.
            _virtualCamera.gameObject.SetActive(false);
        }

    }
}
