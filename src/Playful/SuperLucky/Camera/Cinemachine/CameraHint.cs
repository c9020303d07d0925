using UnityEngine;

namespace Playful.SuperLucky.Camera.Cinemachine
{
    [CreateAssetMenu]
    public class CameraHint : ScriptableObject
    {
        public enum HintYDirection
        {
            Upwards,
            Downwards,
            Either      // always allowed
        }
        
        [Header("Priority")]
        public int Priority = 10;
        
        public enum HintSpline
        {
            X, // 1D hint just constrains y axis
            Y, // 1D hint just constrains x axis
            Both, // 2D hint constrains both axii
            /// <summary>
            /// Must not be chosen on a hint asset.
            /// </summary>
            Neither // Not allowed to have this as a choice, this is just being used in spline explorer
        }

        [Space]
        [Header("Affected Spline(s)")]
        public HintSpline Spline = HintSpline.Y;

        public float YSplineValue = 0.33f;
        public float YSplineTransitionDuration = 0.5f; // this is the time in seconds our spline explorer will take to lerp to the Y Spline value when we want to reset our y position
        [Tooltip("In Spline Units [0,1] per second")]
        public float MaxYSplineSpeed = 1.5f; // after we determine what our spline value is (using the above duration), we will then go there at a max rate of MaxYSplineSpeed (non time-dependent)


        [Space]
        [Header("Y Spline ")]
        [Tooltip("Only do the pitch if it would be going in the right direction from the player's current Y Spline Value")]
        public HintYDirection YDirection;
        public bool UseHomeYSplineValue = false; // only do the pitch if it would be going in the right direction from the player's home position (above or below the ground)

        [Space]
        [Header("X Spline")]
        [Tooltip("[-180, 180]. 0 faces Z+, 90 faces X-, -90 faces X+, 180 faces Z-")]
        public float XOrbitAngle = 0; // spline X value will lerp to this direction since probably want it centered behind the player, etc

        [Space]
        [Header("Rig Settings")]
        public RigSettingsOverride RigSettingsOverride;
        [Tooltip("Set to true if we want these rig settings to apply while player is moving camera around, like in a zoomed camera zone")]
        public bool RigSettingsSurviveInput = false;

        [Space]
        [Header("Reset")] 
        [Tooltip("Should we try to smoothly reset to home Y Spline Pos when this hint becomes invalid?")]
        public bool ResetOnInvalidation; // should we try to smoothly reset to home Y Spline Pos when this hint becomes invalid?
        [Tooltip("Do we want to apply the Reset hint on invalidation even if player has inputted since hint became active?")]
        public bool ResetSurvivesInput; 
        
        [Space]
        [Header("Validity")]
        [Tooltip("Hint stays in queue until invalidated, even if a higher priority event is added. Use for state-driven hints like Burrowing or being inside a zone.")]
        public bool HintSurvivesLosingPriority;
        [Tooltip("Wait this duration (in seconds) before running validator function")]
        public float FirstValidCheckDelay = .3f;
        
        [Header("Restrictions")]
        [Tooltip("Change on init or after cutscenes")]
        public float XOrbitAngleMin = -180f;
        [Tooltip("Change on init or after cutscenes")]
        public float XOrbitAngleMax = 180;
        [Tooltip("Change on init or after cutscenes")]
        public float MaxTargetTrackerZPos = Mathf.Infinity;
    }

}
