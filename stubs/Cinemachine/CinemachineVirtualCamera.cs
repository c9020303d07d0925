// Stand-in for Cinemachine.CinemachineVirtualCamera: places the camera where its body stage puts it (else at its
// own transform) and aims it where its aim stage says (else along its own rotation).
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            foreach (var c in GetComponents<CinemachineComponentBase>()) if (c is T t) return t;
            return null;
        }

        // A pipeline holds one component a stage: adding one replaces the stage's old one.
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            var added = gameObject.AddComponent<T>();
            foreach (var c in GetComponents<CinemachineComponentBase>())
                if (c != added && c.Stage == added.Stage) DestroyImmediate(c);
            return added;
        }

        public void DestroyCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            var c = GetCinemachineComponent<T>();
            if (c != null) DestroyImmediate(c);
        }

        public override void InternalUpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            var state = CameraState.Default;
            state.Lens = m_Lens;
            state.RawPosition = transform.position;
            state.RawOrientation = transform.rotation;
            if (LookAt != null) state.ReferenceLookAt = LookAt.position;
            foreach (CinemachineCore.Stage stage in System.Enum.GetValues(typeof(CinemachineCore.Stage)))
                foreach (var c in GetComponents<CinemachineComponentBase>())
                    if (c.Stage == stage && c.enabled) c.MutateCameraState(ref state, PreviousStateIsValid ? deltaTime : -1f);
            _state = state;
            PreviousStateIsValid = true;
        }
    }
}
