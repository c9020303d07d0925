/*
 * Each frame places the object between its start position and the player, blending each axis by
 * its own factor.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Gameplay.BossBattle
{    
    /// <summary>
    /// Move from our initial position toward the player, based on our axis lerp.
    /// </summary>
    public class LerpToPlayerPosition : MonoBehaviour
    {
        private Vector3 _initialPosition;

        [SerializeField, Tooltip("How far to move from our initial position towards the player.")]
        private Vector3 _axisLerp = Vector3.one;

        void Start()
        {
            _initialPosition = transform.position;
        }

        void Update()
        {
            if (PlayerController.Instance != null)
            {
                // Recomputed from the stored start every frame, so the offset never accumulates.
                // Mathf.Lerp clamps factors to 0..1: start x 0, player x 10 and factor 0.3 give x
                // 3, while 0 keeps the start and 1 matches the player.
                Vector3 targetPos = _initialPosition;
                Vector3 playerPos = PlayerController.Instance.transform.position;

                targetPos.x = Mathf.Lerp(targetPos.x, playerPos.x, _axisLerp.x);
                targetPos.y = Mathf.Lerp(targetPos.y, playerPos.y, _axisLerp.y);
                targetPos.z = Mathf.Lerp(targetPos.z, playerPos.z, _axisLerp.z);

                transform.position = targetPos;
            }
        }
    }
}
