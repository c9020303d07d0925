// Stand-in for Cinemachine.NoiseSettings: a noise profile asset; each channel's amplitude and frequency.
using System;
using UnityEngine;

namespace Cinemachine
{
    public sealed class NoiseSettings : ScriptableObject
    {
        [Serializable]
        public struct NoiseParams
        {
            public float Frequency;
            public float Amplitude;
        }

        public NoiseParams[] PositionNoise = new NoiseParams[0];
        public NoiseParams[] OrientationNoise = new NoiseParams[0];
    }
}
