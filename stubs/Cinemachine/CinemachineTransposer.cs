// Stand-in for Cinemachine.CinemachineTransposer: the body stage that keeps the camera at an offset from its
// Follow target, damped per axis. The statics are the input and collision flags the game's camera sets for it.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTransposer : CinemachineComponentBase
    {
        public static bool HasInput;
        public static bool IsPinned;
        public static bool IsPenetrating;

        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
        public float m_XDamping = 1f;
        public float m_YDamping = 1f;
        public float m_ZDamping = 1f;

        public override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Body; } }

        protected virtual Vector3 Offset(float deltaTime) { return m_FollowOffset; }

        // Moves toward target + offset; a damping of d covers about 1 - e^(-dt/d) of the gap a frame.
        public override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            var follow = FollowTarget;
            if (follow == null) return;
            Vector3 desired = follow.position + Offset(deltaTime);
            if (deltaTime < 0f) { curState.RawPosition = desired; return; }
            Vector3 from = VirtualCamera.PreviousStateIsValid ? VirtualCamera.State.RawPosition : desired;
            curState.RawPosition = new Vector3(Damp(from.x, desired.x, m_XDamping, deltaTime), Damp(from.y, desired.y, m_YDamping, deltaTime), Damp(from.z, desired.z, m_ZDamping, deltaTime));
        }

        static float Damp(float from, float to, float damping, float dt)
        {
            if (damping <= 0f) return to;
            return Mathf.Lerp(from, to, 1f - Mathf.Exp(-dt / damping));
        }
    }
}
