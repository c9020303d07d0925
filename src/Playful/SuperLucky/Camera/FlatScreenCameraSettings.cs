/*
 * Creatable asset holding flat-screen camera tuning: grounded override, follow axis, character
 * viewport placement and bounds, distance, angle, speed limits, field of view, blend speed, effect
 * toggles, orbit and pitch locks, leading flags and the listener offset. The asset only stores
 * values.
 */
using UnityEngine;

namespace Playful.SuperLucky.Camera {
    [CreateAssetMenu]
    public class FlatScreenCameraSettings : ScriptableObject {
        [Tooltip("Camera will track player's movement when not grounded while true.")]
        public bool IgnoreGroundedOverride;

        [Header("Axis Mode Options")]
        [Tooltip("Camera will follow this vector at the location determined by the desired offset, angle, and viewport")]
        public Vector3 Axis;

        [Tooltip("Where we want the character (by default) on the screen. This is the foot position.")]
        public Vector2 DesiredCharacterViewportPosition = new Vector2(0.5f, 0.25f); // [0,1] through the screen

        /// <summary>
        /// Together with MaxScreenBounds, the defaults form a box from (0.3, 0.2) to (0.7, 0.6)
        /// that contains the default desired position (0.5, 0.25).
        /// </summary>
        [Tooltip("Minimum screen bounds for showing character.")]
        public Vector2 MinScreenBounds = new Vector2(0.3f, 0.2f); // [0,1]

        [Tooltip("Maximum screen bounds for showing character.")]
        public Vector2 MaxScreenBounds = new Vector2(0.7f, 0.6f);
        
        /// <summary>
        /// The defaults give a range of ±1.5 around zero.
        /// </summary>
        public float ZOffsetMax = 1.5f;
        public float ZOffsetMin = -1.5f;

        [Tooltip("How far away we want to follow the character.")]
        public float OffsetFromCharacter = 14f;

        [Tooltip("Default angle for looking at the character.")]
        public float DesiredCameraAngle = 10f; // down on character

        [Tooltip("How fast the camera's velocity can accelerate.")]
        public float PositionalSpeedAcceleration = 24f;

        [Tooltip("Maximum speed the camera can travel.")]
        public float MaximumPositionalSpeed = 12f;

        public float Fov = 48f;

        /// <summary>
        /// Per the tooltip, the default 0.25 means a 4-second transition.
        /// </summary>
        [Tooltip("Take 1/BlendCameraLerpSpeed time to transition between settings")]
        public float BlendCameraEntranceLerpSpeed = 0.25f;
        public bool EnableScreenShake = true;

        [Tooltip("Enable depth-of-field post processing effect?")]
        public bool EnableDof = false;

        public bool HeadLookDisabled = false;
        
        [Tooltip("Player will be unable to control Lucky while in this zone.")]
        public bool LocksPlayerControl;
        public CameraMotor.CameraMode CameraModeSetting;

        [Tooltip("Camera will move 1:1 with Lucky")]
        public bool IsFixedToPlayer;

        [Tooltip("Should player be able to modify horizontal orbit with right stick?")]
        public bool FixedOrbit = false;
        
        [Tooltip("If fixed orbit, what is the horizontal orbit parameter [-30,30]")]
        public float FixedOrbitParam = 0f;

        /// <summary>
        /// On the tooltip's scale, the default 0.5 lies halfway between headlook and neutral.
        /// </summary>
        [Tooltip("If fixed pitch, 2 = topdown, 0 = headlook, 1 = neutral ... [0,2]")]
        public float FixedPitchParam = 0.5f;

        public bool FixedPitch = false;

        public bool IgnoreLeading;

        public bool IgnoreXLeading;

        [Tooltip("How offset the Audio Listener should be (+ away from camera / - closer to camera)")]
        public float ListenerOffsetFromCamera;

        public bool IgnoreAnimationFov;
    }
}
