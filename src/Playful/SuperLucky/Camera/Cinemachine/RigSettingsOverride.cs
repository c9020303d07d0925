/*
 * Creatable asset that holds heights and radii for three rigs, in and out smoothing speeds, a
 * spline curvature, and flags for optional look-at position and curvature overrides. The copy
 * constructor builds a field-for-field duplicate of another instance.
 */
using UnityEngine;

namespace Playful.SuperLucky.Camera.Cinemachine {
    [CreateAssetMenu]
    public class RigSettingsOverride : ScriptableObject
    {
        public bool HasLookAtPositionOverride;
        public bool OverrideSplineCurvature;
        
        /// <summary>
        /// Still serialized but hidden from the inspector, so its value comes from code, such as
        /// the copy constructor, or from earlier serialized data.
        /// </summary>
        [HideInInspector]
        public Vector3 LookAtPositionOverride;
        
        public float TopRigHeight = 9f;
        public float TopRigRadius = 3f;
        
        public float MiddleRigHeight = 5f;
        public float MiddleRigRadius = 5f;
        
        public float BottomRigHeight = -1.02f;
        public float BottomRigRadius = 3f;
        
        public float SmoothDampSpeedIn = 0.06f;
        public float SmoothDampSpeedOut = 0.2f;
        
        public float SplineCurvature = .953f;

        /// <summary>
        /// Copies all twelve fields, including the hidden LookAtPositionOverride and both override
        /// flags, so the new object matches settings exactly. A null settings throws
        /// NullReferenceException on the first read.
        /// </summary>
        public RigSettingsOverride(RigSettingsOverride settings)
        {
            TopRigHeight = settings.TopRigHeight;
            TopRigRadius = settings.TopRigRadius;
            
            MiddleRigHeight = settings.MiddleRigHeight;
            MiddleRigRadius = settings.MiddleRigRadius;
            
            BottomRigHeight = settings.BottomRigHeight;
            BottomRigRadius = settings.BottomRigRadius;

            HasLookAtPositionOverride = settings.HasLookAtPositionOverride;
            SmoothDampSpeedIn = settings.SmoothDampSpeedIn;
            SmoothDampSpeedOut = settings.SmoothDampSpeedOut;

            LookAtPositionOverride = settings.LookAtPositionOverride;

            OverrideSplineCurvature = settings.OverrideSplineCurvature;
            SplineCurvature = settings.SplineCurvature;
        }
    }
}
