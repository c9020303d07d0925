/*
 * Loops a platform's "Move" animation with pauses between runs. After InitialDelay the "Move"
 * trigger fires once. From then on, StartAnimationEvent and EndAnimationEvent take turns acting,
 * switched by DoEndAnimationEvent. The end handler waits UpTime and re-enables the colliders; the
 * start handler waits DownTime, and both then fire "Move" again. When DisableCollisionWhileRaising
 * is set, the colliders are switched off in a start event and back on in the next end event.
 * Pauses are divided by Speed so they scale with playback rate.
 */
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Platforms {
    public class FoldingPlatformI : MonoBehaviour
    {
        [SerializeField]
        private float InitialDelay;
        [SerializeField]
        private bool DisableCollisionWhileRaising;
        [SerializeField]
        private Collider[] CollidersToDisable;

        private Animator _myAnimator;

        [SerializeField]
        private float Speed = 1f;
        [SerializeField]
        private float UpTime    = 2f;
        [SerializeField]
        private float DownTime  = 0.5f;

        /// <summary>
        /// True means the next EndAnimationEvent acts, and a StartAnimationEvent only disables
        /// colliders. False means the next StartAnimationEvent schedules the down pause.
        /// </summary>
        private bool DoEndAnimationEvent = true;
    
        private void Start()
        {
            _myAnimator = GetComponent<Animator>();
            if (_myAnimator != null)
            {
                _myAnimator.SetFloat("Speed", Speed);
            }

            StartCoroutine(InitialPause());
        }
    
        private void StartAnimationEvent()
        {
            if (!DoEndAnimationEvent)
            {
                StartCoroutine(PauseAnimation(DownTime));
                // Flipping here hands control back to EndAnimationEvent, so each event acts on
                // alternate cycles only.
                DoEndAnimationEvent = !DoEndAnimationEvent;
            }
            else
            {
                if (DisableCollisionWhileRaising)
                {
                    ActivateColliders(false);
                }
            }
        }

        private void EndAnimationEvent()
        {
            if (DoEndAnimationEvent)
            {
                StartCoroutine(PauseAnimation(UpTime));
                // After this flip, the following end event is ignored until a start event flips
                // the flag back.
                DoEndAnimationEvent = !DoEndAnimationEvent;

                if (DisableCollisionWhileRaising)
                {
                    ActivateColliders(true);
                }
            }
        }

        private IEnumerator InitialPause()
        {
            yield return new WaitForSeconds(InitialDelay);

            PlayAnimation();
        }

        private IEnumerator PauseAnimation(float PauseTime = 0f)
        {
            // Pause length is divided by Speed: an UpTime of 2 at Speed 2 waits 1 second.
            yield return new WaitForSeconds(PauseTime / Speed);

            PlayAnimation();
        }

        private void PlayAnimation()
        {
            if (_myAnimator != null)
            {
                _myAnimator.SetTrigger("Move");
            }
        }

        private void ActivateColliders(bool status)
        {
            // Null entries in CollidersToDisable are skipped.
            for (int i = 0; i < CollidersToDisable.Length; i++)
            {
                Collider toggleCollider = CollidersToDisable[i];
                if (toggleCollider != null)
                {
                    toggleCollider.enabled = status;
                }
            }
        }
    }
}
