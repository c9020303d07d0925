// Stand-in for Cinemachine.CinemachineCollider: would push the camera out of the layers it collides against.
// With no physics solver nothing is hit, so no camera is ever displaced.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineCollider : CinemachineExtension
    {
        public LayerMask m_CollideAgainst = 1;
        public float m_MinimumDistanceFromTarget = 0.1f;

        public bool DidCollideThisFrame { get { return false; } }

        public bool CameraWasDisplaced(CinemachineVirtualCameraBase vcam) { return false; }
    }
}
