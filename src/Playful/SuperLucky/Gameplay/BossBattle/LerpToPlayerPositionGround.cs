/*
 * Applies the same per-axis blend as LerpToPlayerPosition, but toward the player's last ground
 * contact point rather than the player's live position.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Gameplay.BossBattle
{
    /// <summary>
    /// Move from our initial position toward the player/ground, based on our axis lerp.
    /// </summary>
    public class LerpToPlayerPositionGround : MonoBehaviour
    {
        private Vector3 _initialPosition;

        [SerializeField, Tooltip("How far to move from our initial position towards the player's last ground position.")]
        private Vector3 _axisLerp = Vector3.one;

        void Start()
        {
            _initialPosition = transform.position;
        }

        void Update()
        {
            if (PlayerController.Instance != null)
            {
                Vector3 targetPos = _initialPosition;
                // Uses the ground contact point, so a player's jump does not lift the target; with
                // a y factor of 1 the object sits at the player's last ground height.
                Vector3 playerPos = PlayerController.Instance.LastGroundContactPosition;

                targetPos.x = Mathf.Lerp(targetPos.x, playerPos.x, _axisLerp.x);
                targetPos.y = Mathf.Lerp(targetPos.y, playerPos.y, _axisLerp.y);
                targetPos.z = Mathf.Lerp(targetPos.z, playerPos.z, _axisLerp.z);

                transform.position = targetPos;
            }
        }
    }
}
