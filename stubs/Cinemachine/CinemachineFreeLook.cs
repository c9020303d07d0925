// Stand-in for Cinemachine.CinemachineFreeLook: three orbiting rigs (top, middle, bottom) around the Follow
// target; the X axis turns the orbit and the Y axis (0 bottom .. 1 top) blends between the rigs.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        [Serializable]
        public struct Orbit
        {
            public float m_Height;
            public float m_Radius;
            public Orbit(float h, float r) { m_Height = h; m_Radius = r; }
        }

        static readonly string[] RigNames = { "TopRig", "MiddleRig", "BottomRig" };

        public LensSettings m_Lens = LensSettings.Default;
        public AxisState m_XAxis = new AxisState(-180f, 180f, true, 300f, "Mouse X");
        public AxisState m_YAxis = new AxisState(0f, 1f, false, 2f, "Mouse Y") { Value = 0.5f };
        public CinemachineOrbitalTransposer.Heading m_Heading;
        /// <summary>
        /// Only m_Heading.m_Bias is read, and m_RecenterToTargetHeading is never used, while
        /// Cinemachine recenters the X axis and can take the heading from the target.
        /// </summary>
        public AxisState.Recentering m_RecenterToTargetHeading;
        public Orbit[] m_Orbits = { new Orbit(4.5f, 1.75f), new Orbit(2.5f, 3f), new Orbit(0.4f, 1.3f) };
        [Range(0f, 1f)] public float m_SplineCurvature = 0.2f;

        // Called after the axes and rigs have been updated each frame.
        public Action<CinemachineFreeLook> m_PostUpdateHook;

        CinemachineVirtualCamera[] _rigs;

        void Awake() { EnsureRigs(); }

        void EnsureRigs()
        {
            if (_rigs != null) return;
            _rigs = new CinemachineVirtualCamera[3];
            for (int i = 0; i < 3; i++)
            {
                Transform child = transform.Find(RigNames[i]);
                if (child == null)
                {
                    var go = new GameObject(RigNames[i]);
                    go.transform.SetParent(transform, false);
                    child = go.transform;
                }
                var rig = child.GetComponent<CinemachineVirtualCamera>() ?? child.gameObject.AddComponent<CinemachineVirtualCamera>();
                rig.ParentCamera = this;
                Live.Remove(rig);
                if (rig.GetCinemachineComponent<CinemachineOrbitalTransposer>() == null) rig.AddCinemachineComponent<CinemachineOrbitalTransposer>();
                if (rig.GetCinemachineComponent<CinemachineComposer>() == null) rig.AddCinemachineComponent<CinemachineComposer>();
                if (rig.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>() == null) rig.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
                _rigs[i] = rig;
            }
        }

        // 0 top, 1 middle, 2 bottom.
        public CinemachineVirtualCamera GetRig(int i)
        {
            EnsureRigs();
            return i >= 0 && i < 3 ? _rigs[i] : null;
        }

        public override void InternalUpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            EnsureRigs();
            if (deltaTime >= 0f)
            {
                m_XAxis.Update(deltaTime);
                m_YAxis.Update(deltaTime);
            }
            float heading = m_XAxis.Value + m_Heading.m_Bias;
            var states = new CameraState[3];
            for (int i = 0; i < 3; i++)
            {
                var body = _rigs[i].GetCinemachineComponent<CinemachineOrbitalTransposer>();
                if (body != null)
                {
                    body.m_FollowOffset = new Vector3(0f, m_Orbits[i].m_Height, -m_Orbits[i].m_Radius);
                    body.OrbitAngle = heading;
                }
                _rigs[i].m_Lens = m_Lens;
                _rigs[i].PreviousStateIsValid = PreviousStateIsValid;
                _rigs[i].InternalUpdateCameraState(worldUp, deltaTime);
                states[i] = _rigs[i].State;
            }
            float y = Mathf.Clamp01(m_YAxis.Value);
            // Rig states are blended linearly in pairs and m_SplineCurvature is unused, while
            // Cinemachine places the camera on a spline through the three orbits, bent by that
            // curvature.
            _state = y >= 0.5f ? CameraState.Lerp(states[1], states[0], (y - 0.5f) * 2f) : CameraState.Lerp(states[2], states[1], y * 2f);
            _state.Lens = m_Lens;
            PreviousStateIsValid = true;
            if (m_PostUpdateHook != null) m_PostUpdateHook(this);
        }

        public override void OnTargetObjectWarped(Transform target, Vector3 positionDelta)
        {
            base.OnTargetObjectWarped(target, positionDelta);
            if (_rigs != null) foreach (var rig in _rigs) rig.OnTargetObjectWarped(target, positionDelta);
        }
    }
}
