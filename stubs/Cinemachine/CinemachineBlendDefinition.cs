// Stand-in for Cinemachine.CinemachineBlendDefinition: how the brain blends from one camera to the next.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Style { Cut, EaseInOut, EaseIn, EaseOut, HardIn, HardOut, Linear }

        public Style m_Style;
        public float m_Time;

        public CinemachineBlendDefinition(Style style, float time) { m_Style = style; m_Time = time; }

        public float BlendTime { get { return m_Style == Style.Cut ? 0f : m_Time; } }

        // The blend weight at normalized time t.
        public float Evaluate(float t)
        {
            t = Mathf.Clamp01(t);
            // These curves are fixed polynomials in this stub, while Cinemachine takes the blend
            // shape from animation curves.
            switch (m_Style)
            {
                case Style.Cut: return 1f;
                case Style.Linear: return t;
                case Style.EaseIn: return t * t;
                case Style.EaseOut: return 1f - (1f - t) * (1f - t);
                case Style.HardIn: return t * t * t;
                case Style.HardOut: return 1f - (1f - t) * (1f - t) * (1f - t);
                default: return t * t * (3f - 2f * t);
            }
        }
    }
}
