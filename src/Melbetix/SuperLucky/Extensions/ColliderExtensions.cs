/*
 * Treats a collider as the player's when it is a CharacterController on a Player-tagged object, or
 * when its object has a MarbleController. A null collider never counts.
 */
using Playful.SuperLucky.Gameplay.Minigames.Marble;
using UnityEngine;

namespace Playful.SuperLucky.Extensions
{
    public static class ColliderExtensions
    {
        public static bool IsPlayerCollider(this Collider collider)
        {
            return collider != null &&
                (collider is CharacterController && collider.gameObject.CompareTag("Player") || collider.gameObject.GetComponent<MarbleController>() != null);
        }
    }
}
