/*
 * Fires an Animator trigger once after the object starts, optionally after a delay, running the
 * coroutine either on this component or through StaticCoroutine.Do.
 */
using UnityEngine;
using System.Collections;

namespace Playful.SuperLucky.Animators
{
    public class SetAnimationTriggerOnStart : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        [SerializeField] private string _trigger = "Reset";
        [SerializeField] private float _delay;
        [SerializeField] private bool _doViaStaticRoutine;

        private IEnumerator TriggerRoutine()
        {
            if (_delay > 0.0F)
            {
                yield return new WaitForSeconds(_delay);
            }

            // The animator is checked after the wait, so a null reference just skips the trigger.
            if (_animator != null)
            {
                _animator.SetTrigger(_trigger);
            }
        }

        private void Start()
        {
            if (_doViaStaticRoutine)
            {
                StaticCoroutine.Do(TriggerRoutine());
            }
            else
            {
                StartCoroutine(TriggerRoutine());
            }
        }
    }
}
