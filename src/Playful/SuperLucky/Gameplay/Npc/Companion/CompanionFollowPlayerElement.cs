using System.Collections;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Companion
{
    /// <summary>
    /// Keeps a companion near the player, at FollowOffset in the player's frame. PauseThenReturn
    /// lets it stay away (on an errand) for a while before it follows again.
    /// </summary>
    public class CompanionFollowPlayerElement : MonoBehaviour
    {
        public Vector3 FollowOffset = new Vector3(0.75f, 1.5f, -0.5f);
        public float FollowSpeed = 8f;

        public bool IsPaused { get; private set; }

        public IEnumerator PauseThenReturn(float duration)
        {
            IsPaused = true;
            yield return new WaitForSeconds(duration);
            IsPaused = false;
        }

        private void LateUpdate()
        {
            if (IsPaused || PlayerController.Instance == null)
            {
                return;
            }

            Vector3 target = PlayerController.Instance.transform.TransformPoint(FollowOffset);
            transform.position = Vector3.MoveTowards(transform.position, target, FollowSpeed * Time.deltaTime);
        }
    }
}
