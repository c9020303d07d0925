// Stand-in for Cinemachine.AxisState: an input-driven axis value with limits, wrap and speed.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct AxisState
    {
        public float Value;
        public float m_MaxSpeed;
        public float m_AccelTime;
        public float m_DecelTime;
        public string m_InputAxisName;
        public float m_InputAxisValue;
        public bool m_InvertInput;
        public float m_MinValue;
        public float m_MaxValue;
        public bool m_Wrap;

        public AxisState(float minValue, float maxValue, bool wrap, float maxSpeed, string name)
        {
            Value = 0f; m_MinValue = minValue; m_MaxValue = maxValue; m_Wrap = wrap; m_MaxSpeed = maxSpeed;
            m_AccelTime = 0.1f; m_DecelTime = 0.1f; m_InputAxisName = name; m_InputAxisValue = 0f; m_InvertInput = false;
        }

        // Reads the axis input, moves Value by it at m_MaxSpeed per second, then wraps or clamps.
        // Returns true when the input moved the axis.
        public bool Update(float deltaTime)
        {
            if (!string.IsNullOrEmpty(m_InputAxisName)) m_InputAxisValue = CinemachineCore.GetInputAxis(m_InputAxisName);
            float input = m_InvertInput ? -m_InputAxisValue : m_InputAxisValue;
            Value += input * m_MaxSpeed * Mathf.Max(deltaTime, 0f);
            float range = m_MaxValue - m_MinValue;
            if (m_Wrap && range > 0f)
            {
                while (Value > m_MaxValue) Value -= range;
                while (Value < m_MinValue) Value += range;
            }
            else Value = Mathf.Clamp(Value, m_MinValue, m_MaxValue);
            return Mathf.Abs(input) > 0.0001f;
        }

        [Serializable]
        public struct Recentering
        {
            public bool m_enabled;
            public float m_WaitTime;
            public float m_RecenteringTime;
        }
    }
}
