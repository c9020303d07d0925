/*
 * After a delay, moves an object or the player to a target transform's position with Go tweens,
 * optionally also rotating the object. A tween starts from Start, and again on enable when
 * _tweenOnEnable is set. _activeCoroutine prevents two tweens being scheduled at once and is
 * cleared when the coroutine ends or the GameObject is deactivated. The created tweens are kept
 * for callers and removed from Go when the component is destroyed.
 */
using Playful.SuperLucky.Gameplay.Player;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Events
{
    public class TweenTo : MonoBehaviour
    {
        [SerializeField] Transform _objectToMove = null;
        [SerializeField] Transform _target = null;
        [SerializeField] float _tweenTime = 0f;
        [SerializeField] float _tweenDelay = 0f;
        [SerializeField] bool _tweenRotation = false;
        [SerializeField] bool _movePlayer = false;
        [SerializeField] bool _tweenOnEnable = false;
        [SerializeField] GoEaseType _easeType = GoEaseType.Linear;

        GoTween _positionTween;
        GoTween _rotationTween;

        Coroutine _activeCoroutine;

        private void Start()
        {
            // On first activation OnEnable runs before Start, so with _tweenOnEnable the coroutine
            // is already running and Start does not begin a second one.
            if (_activeCoroutine == null)
            {
                _activeCoroutine = StartCoroutine(DoTween());
            }
        }

        private void OnEnable()
        {
            if (_tweenOnEnable && _activeCoroutine == null)
            {
                _activeCoroutine = StartCoroutine(DoTween());
            }
        }

        private void OnDisable()
        {
            // Deactivating the object stops its coroutines (disabling this component does not), so
            // allow a new tween on the next enable.
            if (!gameObject.activeInHierarchy)
            {
                _activeCoroutine = null;
            }
        }

        IEnumerator DoTween()
        {
            // _target is read after the delay, so a SetTarget call made during the wait still
            // applies.
            yield return new WaitForSeconds(_tweenDelay);

            if (_movePlayer)
            {
                // Moving the player ignores _objectToMove and _tweenRotation.
                _positionTween = PlayerController.Instance.transform.positionTo(_tweenTime, _target.position, _easeType, false);
            }
            else
            {
                _positionTween = _objectToMove.positionTo(_tweenTime, _target.position, _easeType, false);

                if (_tweenRotation)
                {
                    _rotationTween = _objectToMove.rotationTo(_tweenTime, _target.eulerAngles, false, _easeType);
                }
            }

            // Kill the coroutine
            _activeCoroutine = null;
        }

        private void OnDestroy()
        {
            // Stops both tweens so they no longer move the object after this component is gone.
            Go.removeTween(_positionTween);
            Go.removeTween(_rotationTween);
        }

        public void SetTarget(Transform newTarget)
        {
            _target = newTarget;
        }

        public void SetObjectToMove(Transform newObject)
        {
            _objectToMove = newObject;
        }

        public void SetTweenTime(float newTime)
        {
            _tweenTime = newTime;
        }

        public float GetTweenTime()
        {
            return _tweenTime;
        }

        public GoTween GetPostionTween()
        {
            return _positionTween;
        }

        public GoTween GetRotationTween()
        {
            return _rotationTween;
        }

        public void SetTweenRotation(bool shouldRotate)
        {
            _tweenRotation = shouldRotate;
        }
    }
}
