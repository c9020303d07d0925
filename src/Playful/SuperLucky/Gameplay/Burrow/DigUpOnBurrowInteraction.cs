/*
 * On the first burrow interaction, hides the buried visual, fires the unearth animator trigger and
 * the named effect. Then, after the unearth clip's length, it makes the unearthed object's
 * rigidbody non-kinematic and enables its collider. Start registers the handler and caches the
 * first collider and rigidbody found on or under the unearthed object. _isDugUp turns later events
 * into no-ops.
 */
using System.Collections;
using Playful.SuperLucky.Interactions;
using UnityEngine;
namespace Playful.SuperLucky.Gameplay.Burrow
{
    /// <summary>
    /// Triggers a dig up over and animator, and then revals the associated gameobject
    /// </summary>
    public class DigUpOnBurrowInteraction : BurrowInteractable
    {
        [SerializeField] GameObject _buriedVisual;
        [SerializeField] Animator _unearthAnimator;
        [SerializeField] string _unearthAnimationTrigger;
        [SerializeField] AnimationClip _unearthAnimationClip;
        [SerializeField] GameObject _unearthedGameObject;
        [SerializeField] string _unearthEffectName;

        Collider _unearthedGameObjectCollider;
        Rigidbody _unearthedGameObjectRigidBody;
        bool _isDugUp;

        void Start()
        {
            Events.RegisterEventHandler<BurrowInteractionEvent>(DigUp);

            // GetComponentInChildren searches the object itself and then its children, and only
            // the first match is kept.
            _unearthedGameObjectCollider = _unearthedGameObject.GetComponentInChildren<Collider>();
            _unearthedGameObjectRigidBody = _unearthedGameObject.GetComponentInChildren<Rigidbody>();
        }

        void DigUp(BurrowInteractionEvent e)
        {
            if(!_isDugUp)
            {
                // Set before anything else, so a repeated interaction cannot replay the animation
                // or effect.
                _isDugUp = true;
                _buriedVisual.SetActive(false);
                _unearthAnimator.SetTrigger(_unearthAnimationTrigger);

                EffectUtil.PlayEffect(this, _unearthEffectName, false, false);

                // The coroutine starts only if at least one of the two components was found, and
                // each is then checked again on its own.
                if(_unearthedGameObjectCollider != null ||
                    _unearthedGameObjectRigidBody != null)
                {
                    // The delay is the clip's length in seconds. The coroutine runs on this
                    // component, so disabling it before the delay ends stops physics from coming
                    // back.
                    StartCoroutine(ReenablePhysics(_unearthAnimationClip.length));
                }
            }
        }

        private IEnumerator ReenablePhysics(float delay)
        {
            yield return new WaitForSeconds(delay);

            if(_unearthedGameObjectRigidBody != null)
            {
                _unearthedGameObjectRigidBody.isKinematic = false;
            }

            if(_unearthedGameObjectCollider != null)
            {
                _unearthedGameObjectCollider.enabled = true;
            }
        }
    }
}
