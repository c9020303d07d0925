// Stand-in for Cinemachine.CinemachineVirtualCameraBase: a virtual camera the brain can pick by priority.
// Enabled cameras are kept in order of activation, the most recent first, as the brain breaks ties that way.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        internal static readonly List<CinemachineVirtualCameraBase> Live = new List<CinemachineVirtualCameraBase>();

        public int m_Priority = 10;
        [SerializeField] Transform m_LookAt;
        [SerializeField] Transform m_Follow;
        internal CameraState _state = CameraState.Default;

        // Set on rigs that a parent camera drives; the brain does not pick those itself.
        internal CinemachineVirtualCameraBase ParentCamera;

        public string Name { get { return name; } }
        public int Priority { get { return m_Priority; } set { m_Priority = value; } }
        // A rig looks at and follows what its parent camera does.
        public virtual Transform LookAt { get { return ParentCamera != null ? ParentCamera.LookAt : m_LookAt; } set { m_LookAt = value; } }
        public virtual Transform Follow { get { return ParentCamera != null ? ParentCamera.Follow : m_Follow; } set { m_Follow = value; } }
        public CameraState State { get { return _state; } }
        public GameObject VirtualCameraGameObject { get { return this != null ? gameObject : null; } }
        public bool IsValid { get { return this != null; } }
        public bool PreviousStateIsValid { get; set; }

        protected virtual void OnEnable()
        {
            Live.Remove(this);
            if (ParentCamera == null) Live.Insert(0, this);
        }

        protected virtual void OnDisable() { Live.Remove(this); PreviousStateIsValid = false; }

        // Computes State for this frame; the brain calls it on the live camera.
        public abstract void InternalUpdateCameraState(Vector3 worldUp, float deltaTime);

        // The target jumped by positionDelta: move along with it instead of damping after it.
        public virtual void OnTargetObjectWarped(Transform target, Vector3 positionDelta)
        {
            if (target == Follow) { transform.position += positionDelta; _state.RawPosition += positionDelta; }
        }
    }
}
