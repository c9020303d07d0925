// Stand-in for Cinemachine.CinemachineBrain: each LateUpdate it follows the live virtual camera of highest
// priority (ties go to the one enabled last; a solo camera overrides all), blends to a newly chosen one by
// the blend settings, and puts its Camera at the resulting position, rotation and lens.
using System;
using UnityEngine;

namespace Cinemachine
{
    [RequireComponent(typeof(UnityEngine.Camera))]
    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);
        public CinemachineBlenderSettings m_CustomBlends;

        public static ICinemachineCamera SoloCamera { get; set; }

        ICinemachineCamera _active;
        CameraState _blendFrom;
        CinemachineBlendDefinition _blend;
        float _blendElapsed;
        ICinemachineCamera _blendFromCamera;

        public UnityEngine.Camera OutputCamera { get { return GetComponent<UnityEngine.Camera>(); } }
        public ICinemachineCamera ActiveVirtualCamera { get { return _active != null && _active.IsValid ? _active : null; } }
        public bool IsBlending { get { return _blendFromCamera != null && _blendElapsed < _blend.BlendTime; } }

        // Live: the active camera, a rig of it, or the one being blended away from.
        public bool IsLive(ICinemachineCamera vcam)
        {
            if (vcam == null) return false;
            if (ActiveVirtualCamera == vcam || (IsBlending && _blendFromCamera == vcam)) return true;
            var b = vcam as CinemachineVirtualCameraBase;
            return b != null && b.ParentCamera != null && IsLive(b.ParentCamera);
        }

        [Obsolete("The brain is updated by the frame loop")]
        public void Pause() { }

        ICinemachineCamera Choose()
        {
            if (SoloCamera != null && SoloCamera.IsValid) return SoloCamera;
            CinemachineVirtualCameraBase best = null;
            foreach (var v in CinemachineVirtualCameraBase.Live)
                if (v != null && v.isActiveAndEnabled && (best == null || v.Priority > best.Priority)) best = v;
            return best;
        }

        void LateUpdate()
        {
            float dt = Time.deltaTime;
            var next = Choose();
            if (next != ActiveVirtualCamera)
            {
                var previous = ActiveVirtualCamera;
                if (previous != null && next != null)
                {
                    // The outgoing state is captured once and then held still, while Cinemachine
                    // keeps updating the outgoing camera throughout the blend. If a blend is
                    // interrupted, the new blend starts from the mixed state reached so far.
                    _blendFrom = IsBlending ? CurrentState() : previous.State;
                    _blendFromCamera = previous;
                    _blend = m_CustomBlends != null ? m_CustomBlends.GetBlendForVirtualCameras(previous.Name, next.Name, m_DefaultBlend) : m_DefaultBlend;
                    _blendElapsed = 0f;
                }
                else _blendFromCamera = null;
                _active = next;
                var nb = next as CinemachineVirtualCameraBase;
                if (nb != null) nb.PreviousStateIsValid = false;
            }
            else if (_blendFromCamera != null) _blendElapsed += dt;
            var vb = ActiveVirtualCamera as CinemachineVirtualCameraBase;
            if (vb == null) return;
            // Only the active camera is updated, so the camera being blended away from stays at
            // its captured state.
            vb.InternalUpdateCameraState(Vector3.up, dt);
            Apply(CurrentState());
        }

        CameraState CurrentState()
        {
            var target = ActiveVirtualCamera.State;
            if (!IsBlending) return target;
            return CameraState.Lerp(_blendFrom, target, _blend.Evaluate(_blendElapsed / _blend.BlendTime));
        }

        void Apply(CameraState state)
        {
            transform.SetPositionAndRotation(state.FinalPosition, state.FinalOrientation);
            var cam = OutputCamera;
            if (cam == null) return;
            cam.fieldOfView = state.Lens.FieldOfView;
            cam.orthographicSize = state.Lens.OrthographicSize;
            cam.nearClipPlane = state.Lens.NearClipPlane;
            cam.farClipPlane = state.Lens.FarClipPlane;
        }
    }
}
