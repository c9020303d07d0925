// Stand-in for Cinemachine.CinemachineComponentBase: a stage of a virtual camera's pipeline (body, aim or noise).
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public abstract CinemachineCore.Stage Stage { get; }

        public CinemachineVirtualCameraBase VirtualCamera { get { return GetComponentInParent<CinemachineVirtualCameraBase>(); } }
        public Transform FollowTarget { get { var v = VirtualCamera; return v != null ? v.Follow : null; } }
        public Transform LookAtTarget { get { var v = VirtualCamera; return v != null ? v.LookAt : null; } }

        public abstract void MutateCameraState(ref CameraState curState, float deltaTime);
    }
}
