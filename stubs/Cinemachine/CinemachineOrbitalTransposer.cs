// Stand-in for Cinemachine.CinemachineOrbitalTransposer: a transposer whose offset turns around the target by a heading.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineOrbitalTransposer : CinemachineTransposer
    {
        [Serializable]
        public struct Heading
        {
            public float m_Bias;
        }

        public Heading m_Heading;
        public AxisState m_XAxis = new AxisState(-180f, 180f, true, 300f, "Mouse X");
        public AxisState.Recentering m_RecenterToTargetHeading;

        // Degrees the offset is turned around world up, set by the free look that owns this rig.
        internal float OrbitAngle;

        protected override Vector3 Offset(float deltaTime) { return Quaternion.AngleAxis(OrbitAngle, Vector3.up) * m_FollowOffset; }
    }
}
