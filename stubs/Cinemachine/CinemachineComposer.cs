// Stand-in for Cinemachine.CinemachineComposer: the aim stage that turns the camera toward its LookAt target
// (the dead and soft zones are kept; there is no screen to frame them on).
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineComposer : CinemachineComponentBase
    {
        public Vector3 m_TrackedObjectOffset;
        public float m_DeadZoneWidth;
        public float m_DeadZoneHeight;
        public float m_SoftZoneWidth = 0.8f;
        public float m_SoftZoneHeight = 0.8f;
        public float m_ScreenX = 0.5f;
        public float m_ScreenY = 0.5f;

        public override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Aim; } }

        public override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            var target = LookAtTarget;
            if (target == null) return;
            Vector3 dir = target.position + m_TrackedObjectOffset - curState.CorrectedPosition;
            curState.ReferenceLookAt = target.position + m_TrackedObjectOffset;
            if (dir.sqrMagnitude > 1e-6f) curState.RawOrientation = Quaternion.LookRotation(dir, Vector3.up);
        }
    }
}
