/*
 * An asset, creatable from the Assets create menu, that holds tuning values for the VR camera; its
 * fields only store data and have no behaviour here.
 */
using UnityEngine;

namespace Playful.SuperLucky.Camera
{
    [CreateAssetMenu]
    public class VrCameraSettings : ScriptableObject
    {
        /// <summary>
        /// Hidden from the inspector, so its value comes from code or from existing serialized data
        /// rather than manual editing.
        /// </summary>
        [HideInInspector]
        public float GainCameraProportion;

        public bool FollowPath;

        [Tooltip("Camera will track player's movement when not grounded while true")]
        [SerializeField]
        public bool IgnoreGroundedOverride;

        public float IPDScale = 1f;

        public Vector3 SpeedScalar = new Vector3(1f,0.5f,1f);
        public float TargetSpeed = 1f;
        public bool UseThrustMotor = true;

        /// <summary>
        /// The defaults span the whole float range, so no height bound is configured unless these
        /// are changed.
        /// </summary>
        public float MaxY = float.MaxValue;
        public float MinY = float.MinValue;
        public Vector3 CameraBias = new Vector3(0, 2, -6f);
        [Tooltip("Z Gain when player is moving towards the camera")]
        public bool ZGainEnabled = true;
        [SerializeField]
        [Tooltip("[ZGainEnabled must be true] How far the additional camera offset tries to be based on the player's velocity.")]
        public float ZGainPerUnitOfVelocity = 0.4f;
        public float MaxVelocity = 10f;
        public float CloseZ = 2f;
        public float Thrust = 10f;
        public Vector3 TargetOffset = new Vector3(0, 6, -9f);
    }
}
