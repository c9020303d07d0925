// Stand-in for Cinemachine.CinemachineBlenderSettings: blends chosen by the names of the cameras they go between.
using System;
using UnityEngine;

namespace Cinemachine
{
    public sealed class CinemachineBlenderSettings : ScriptableObject
    {
        public const string kBlendFromAnyCameraLabel = "**ANY CAMERA**";

        [Serializable]
        public struct CustomBlend
        {
            public string m_From;
            public string m_To;
            public CinemachineBlendDefinition m_Blend;
        }

        public CustomBlend[] m_CustomBlends = new CustomBlend[0];

        // The blend set for this pair of cameras, else one from or to any camera, else the default.
        public CinemachineBlendDefinition GetBlendForVirtualCameras(string fromCameraName, string toCameraName, CinemachineBlendDefinition defaultBlend)
        {
            foreach (var b in m_CustomBlends) if (b.m_From == fromCameraName && b.m_To == toCameraName) return b.m_Blend;
            foreach (var b in m_CustomBlends)
                if ((b.m_From == kBlendFromAnyCameraLabel && b.m_To == toCameraName) || (b.m_From == fromCameraName && b.m_To == kBlendFromAnyCameraLabel)) return b.m_Blend;
            return defaultBlend;
        }
    }
}
