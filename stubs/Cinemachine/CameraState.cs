// Stand-in for Cinemachine.CameraState: where a virtual camera puts the camera, and its lens.
using UnityEngine;

namespace Cinemachine
{
    public struct CameraState
    {
        public LensSettings Lens;
        public Vector3 RawPosition;
        public Quaternion RawOrientation;
        public Vector3 PositionCorrection;
        public Vector3 ReferenceLookAt;

        public Vector3 CorrectedPosition { get { return RawPosition + PositionCorrection; } }
        public Vector3 FinalPosition { get { return CorrectedPosition; } }
        /// <summary>
        /// FinalOrientation is just RawOrientation in this stub, while Cinemachine also applies an
        /// orientation correction and the lens Dutch angle.
        /// </summary>
        public Quaternion FinalOrientation { get { return RawOrientation; } }

        public static CameraState Default { get { return new CameraState { Lens = LensSettings.Default, RawOrientation = Quaternion.identity }; } }

        // Blends two states: positions and lenses linearly, orientations by slerp.
        public static CameraState Lerp(CameraState a, CameraState b, float t)
        {
            return new CameraState
            {
                Lens = LensSettings.Lerp(a.Lens, b.Lens, t),
                RawPosition = Vector3.Lerp(a.RawPosition, b.RawPosition, t),
                RawOrientation = Quaternion.Slerp(a.RawOrientation, b.RawOrientation, t),
                PositionCorrection = Vector3.Lerp(a.PositionCorrection, b.PositionCorrection, t),
                ReferenceLookAt = Vector3.Lerp(a.ReferenceLookAt, b.ReferenceLookAt, t),
            };
        }
    }
}
