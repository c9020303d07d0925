/*
 * Fires a named trigger on an assigned animator, silently ignoring a missing animator or an empty
 * name.
 */
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserAnimController : MonoBehaviour
    {
        [SerializeField] private Animator _animator;

        /// <summary>
        /// Plays a specific animation sequence
        /// </summary>
        public void PlaySequence(string sequenceName)
        {
            if (_animator == null || string.IsNullOrEmpty(sequenceName)) return;

            _animator.SetTrigger(sequenceName);
        }
    }
}
