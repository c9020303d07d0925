using Playful.SuperLucky.Events;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Events
{
    /// <summary>
    /// This class will SetTrigger on the animator string specified when the player swipes on the object.  The script should
    /// sit on an object with a collider.
    /// </summary>
    public class SendAnimValueOnPlayerSwipe : Element
    {
        public Animator Animator;
        public string AnimatorTrigger;
        public bool OnceOnly;

        private bool _triggerFired = false;

        private void Start()
        {
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
        }

        private void OnSwipeInteraction(SwipeInteractionEvent e)
        {
            // The event is accepted even without an Animator. In that case _triggerFired stays
            // false.
            if (OnceOnly && _triggerFired == false || OnceOnly == false)
            {
                e.Accept();
                if (Animator)
                {
                    Animator.SetTrigger(AnimatorTrigger);
                    _triggerFired = true;
                }
            }
        }
    }
}
