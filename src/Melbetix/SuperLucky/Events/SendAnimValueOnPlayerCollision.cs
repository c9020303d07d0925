using Playful.SuperLucky.Events;
using UnityEngine;

namespace Playful.SuperLucky.Events
{
    /// <summary>
    /// This class will SetTrigger on the animator string specified when the player collides with the object.  The script should
    /// sit on an object with a collider, and the collider should have a rigid body. Kinematic is okay.
    /// </summary>
    public class SendAnimValueOnPlayerCollision : Element
    {
        public Animator Animator;
        public string AnimatorString;
        public bool SendOnlyOnce = true;
        public bool SendOnlyIfAbove;

        private bool _sent;

        private void OnCollisionEnter(Collision collision)
        {
            if (SendOnlyIfAbove)
            {
                // Compares pivot heights only, not contact points.
                if (collision.collider.transform.position.y <= transform.position.y)
                    return;
            }
            // The && binds tighter than ||, so this passes when the trigger has not been sent or
            // when repeats are allowed.
            if (!_sent && SendOnlyOnce || !SendOnlyOnce)
            {
                if (collision.collider != null)
                {
                    if (collision.collider.transform != null)
                    {
                        // The Player tag is checked on the collider's parent, so a player collider
                        // at the top of its hierarchy never matches.
                        if (collision.collider.transform.parent != null)
                        {
                            if (collision.collider.transform.parent.gameObject.CompareTag("Player"))
                            {
                                Animator.SetTrigger(AnimatorString);
                                _sent = true;
                            }
                        }
                    }
                }
            }
        }
    }
}
