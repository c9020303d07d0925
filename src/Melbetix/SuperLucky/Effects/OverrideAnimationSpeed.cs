/*
 * Moves an Animator's playback speed to a target value, either at once or by lerping over
 * _smoothTime seconds in a coroutine. Enabling the component heads toward _speed, and SetAnimSpeed
 * heads toward any other value. Both stop this component's running coroutines first, so only one
 * transition runs at a time. A new transition starts from whatever speed the animator has at that
 * moment, which may be partway through the previous one.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    public class OverrideAnimationSpeed : MonoBehaviour
    {
        [SerializeField] private float _speed;
        [SerializeField] private Animator _myAnimator;
        [SerializeField] private float _smoothTime;

        private void OnEnable()
        {            
            StopAllCoroutines();

            StartCoroutine(SetSpeed(_speed, _smoothTime));
        }

        public void SetAnimSpeed(float newSpeed)
        {
            StopAllCoroutines();

            StartCoroutine(SetSpeed(newSpeed, _smoothTime));
        }

        /// <summary>
        /// Lerps from the starting speed to newSpeed: from 1 to 3 over 0.5 s, the speed is 2 after
        /// 0.25 s. On the last frame currentTime/smoothTime is at least 1, and Mathf.Lerp clamps
        /// it, so the speed ends exactly on newSpeed. With no Animator the coroutine ends at once.
        /// </summary>
        IEnumerator SetSpeed(float newSpeed, float smoothTime = 0)
        {
            if (_myAnimator != null)
            {
                //Reference the animator's current speed before applying change
                float currentSpeed = _myAnimator.speed;

                //Variable to track the current time
                float currentTime = 0f;

                //If the smooth time is 0 skip the transition between speeds, also prevents divide by zero
                if(smoothTime == 0)
                {
                    _myAnimator.speed = newSpeed;
                }
                else
                {
                    while (true)
                    {
                        float lerpValue = 0f;
                        currentTime += Time.deltaTime;

                        //prevent divide by 0
                        if (currentTime > 0)
                        {
                            lerpValue = currentTime / smoothTime;
                        }

                        _myAnimator.speed = Mathf.Lerp(currentSpeed, newSpeed, lerpValue);

                        if (currentTime >= smoothTime)
                        {
                            break;
                        }

                        // Waits one frame between steps, so the transition follows Time.deltaTime.
                        yield return null;
                    }
                }
            }
        }
    }
}
