/*
 * Turns a bounce interaction into a camera pitch hint. When a player exists and pitching is
 * enabled, it sends the configured hint to the free-look modifier's transform as a
 * CameraHintEvent, with a player check chosen from the bounce event's flag.
 */
using Playful.Events;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Camera.Cinemachine
{
    public class CameraBounceReaction : MonoBehaviour
    {
        public static float StrongBounceForceThreshold = 20;

        [SerializeField] 
        private CameraHint _bounceHint;
        
        [Header("Camera Settings")]
        [SerializeField] private bool _pitchOnBounce = true;

        public void DoBounceReaction(BounceInteractionEvent e)
        {
            if (PlayerController.Instance != null)
            {
                if (_pitchOnBounce)
                {
                    // Chooses which player check is passed as the hint's auto-pitch validity test,
                    // depending on the event's below-threshold grounding flag.
                    CameraHintEvent.IsAutoPitchValid pitchAllowedCheck = e.WaitForPlayerToBeGroundedBelowYThresholdToResetCamera ? (CameraHintEvent.IsAutoPitchValid)PlayerController.PlayerExistsAndNotGroundedBeneathCameraResetThreshold : PlayerController.PlayerExistsAndNotGrounded;
                    CameraManager.Instance.FreeLookCameraModifier.transform.SendEvent(new CameraHintEvent(this,
                        _bounceHint, pitchAllowedCheck));
                }
            }
        }
    }
}
