// Stand-in for Cinemachine.CinemachineExtension: an add-on that post-processes the state of the virtual camera it sits on.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineExtension : MonoBehaviour
    {
        public CinemachineVirtualCameraBase VirtualCamera { get { return GetComponent<CinemachineVirtualCameraBase>(); } }
    }
}
