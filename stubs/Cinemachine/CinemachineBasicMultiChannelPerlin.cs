// Stand-in for Cinemachine.CinemachineBasicMultiChannelPerlin: the noise stage that shakes the camera by its
// noise profile, scaled by the amplitude and frequency gains.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public NoiseSettings m_NoiseProfile;
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
        float _time;

        public override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Noise; } }

        // Offsets the position along each axis by Perlin noise of each position channel.
        public override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            if (m_NoiseProfile == null || deltaTime < 0f) return;
            _time += deltaTime * m_FrequencyGain;
            Vector3 offset = Vector3.zero;
            foreach (var p in m_NoiseProfile.PositionNoise)
            {
                float t = _time * p.Frequency;
                offset += new Vector3(Mathf.PerlinNoise(t, 0f) - 0.5f, Mathf.PerlinNoise(0f, t) - 0.5f, Mathf.PerlinNoise(t, t) - 0.5f) * (2f * p.Amplitude);
            }
            curState.PositionCorrection += curState.RawOrientation * (offset * m_AmplitudeGain);
        }
    }
}
