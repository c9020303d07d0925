/*
 * Sends the player into another scene and later brings them back to a stored exit point. Entering
 * the trigger records the exit ID and position in CheckpointManager, starts the scene load and
 * optionally marks a checkpoint there. On a later Start, a stored exit position is applied to the
 * player, the camera is warped and the stored position is cleared.
 */
using UnityEngine;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Camera;

namespace Playful.SuperLucky.Gameplay.Minigames.BalloonDash
{
    public class EmbarkZone : MonoBehaviour
    {
        [Header("Leaving Scene")]
        [SerializeField] private string _sceneName;
        [SerializeField] private string ExitPositionID;
        [SerializeField] private Transform _exitTransform;
        [Tooltip("Should player respawn here")]
        [SerializeField] private bool _isExitACheckpoint;

        private void Start()
        {
            if (CheckpointManager.TryGetExitPosition(out Vector3 position))
            {
                PlayerController player = PlayerController.Instance;
                player.transform.position = position;
                CameraMotor.Instance.Warp(true, true);
                // Clearing makes the exit position apply only once, not on every later Start.
                CheckpointManager.ClearExitPosition();
            }
        }

        void OnTriggerEnter(Collider other)
        {
            PlayerController player = HelperFunctions.FindComponentUpwards<PlayerController>(other.gameObject);

            if (player != null)
            {
                CheckpointManager.ExitOverride = ExitPositionID;
                CheckpointManager.SetExitPosition(_exitTransform.position);

                GameHook.Instance.LoadScene(_sceneName, GameHook.LoadType.Progress);

                if (_isExitACheckpoint == true)
                {
                    CheckpointManager.MarkCheckpoint(_exitTransform.position, true, false);
                }
            }
        }
		
    }
}
