/*
 * Passes action triggers to an assigned AnimationActionController, so the Animator's GameObject
 * can reach a controller on another object. With no controller assigned, triggers are dropped.
 */
using UnityEngine;

namespace Playful.SuperLucky.Sequences
{
    public class AnimationActionControllerProxy : MonoBehaviour
    {
        [SerializeField]
        private AnimationActionController _controller;

        public void RespondTo(string trigger)
        {
            if (_controller == null)
            {
                return;
            }

            _controller.RespondTo(trigger);
        }
    }
}
