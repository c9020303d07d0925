// Stand-in for Cinemachine.LensSettings: the lens a virtual camera gives the camera.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Dutch;

        public static LensSettings Default { get { return new LensSettings { FieldOfView = 40f, OrthographicSize = 10f, NearClipPlane = 0.1f, FarClipPlane = 5000f }; } }

        public static LensSettings Lerp(LensSettings a, LensSettings b, float t)
        {
            return new LensSettings
            {
                FieldOfView = Mathf.Lerp(a.FieldOfView, b.FieldOfView, t),
                OrthographicSize = Mathf.Lerp(a.OrthographicSize, b.OrthographicSize, t),
                NearClipPlane = Mathf.Lerp(a.NearClipPlane, b.NearClipPlane, t),
                FarClipPlane = Mathf.Lerp(a.FarClipPlane, b.FarClipPlane, t),
                Dutch = Mathf.Lerp(a.Dutch, b.Dutch, t),
            };
        }
    }
}
