/*
 * Moves the object along its forward axis at Speed units per second. Once DelayLerpTime has
 * counted down to zero, a positive FollowPlayerLerpSpeed also turns it each frame toward a point
 * one unit above the player.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.ProjectileSystem
{
    public class ProjectileMoverForward : MonoBehaviour
    {
        public float Speed = 1.0f;
        [Tooltip("How quickly we lerp our forward vector to point towards the player (-1 to disable)")]
        public float FollowPlayerLerpSpeed = -1.0f;
        public float DelayLerpTime = 0.0f;

        void Update()
        {
            if (DelayLerpTime > 0.0f)
                DelayLerpTime -= Time.deltaTime;

            transform.position +=  transform.forward * Speed * Time.deltaTime;

            if(DelayLerpTime <= 0 && FollowPlayerLerpSpeed > 0.0f && Player.PlayerController.Instance != null)
            {
                // Quaternion.Lerp clamps its factor to 0 to 1, so a FollowPlayerLerpSpeed of 2 at
                // 60 frames per second turns about a thirtieth of the way to the player each
                // frame.
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation((Player.PlayerController.Instance.transform.position + Vector3.up)-transform.position), FollowPlayerLerpSpeed * Time.deltaTime);
            }
        }
    }
}
