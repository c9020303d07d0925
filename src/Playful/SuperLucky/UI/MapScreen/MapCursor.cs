/*
 * Moves a map cursor along map paths. A spline animator target travels the path's spline, and
 * Update eases the cursor toward that target each frame using unscaled time. When the cursor comes
 * within 0.1 units of the path's end point, it stops the walk animation, sets an optional
 * blackboard flag and calls an optional callback, once per arrival. The intro and outro coroutines
 * take over by setting IsPlayingExclusiveSequence: they snap the position, fire an animator
 * trigger and wait for the Idle or Exited state. _hackLeaveInPlaceAfterIntro keeps the cursor
 * still after an intro until a path is set.
 */
using System;
using System.Collections;
using Playful.SuperLucky.Records;
using Playful.Unity.Animation;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Ui.MapScreen
{
    public class MapCursor : MonoBehaviour
    {
        // Public props.
        public bool IsPlayingExclusiveSequence { get; private set; }
        /// <summary>
        /// Becomes true only once the intro animation has reached Idle.
        /// </summary>
        public bool HasPlayedIntroSequence { get; private set; }


        [SerializeField]
        private PlayfulSplineAnimator _splineAnimatorTarget;

        /// <summary>
        /// Fraction of the remaining gap covered per second; see Update.
        /// </summary>
        [SerializeField]
        private float _interpSpeed;

        [SerializeField]
        private Animator _animator;
        /// <summary>
        /// The path's end point, used for the arrival test. This is not the moving spline target
        /// that the cursor chases.
        /// </summary>
        private Vector3 _destPosition;
        private MapPath _mapPath;

        /// <summary>
        /// Makes the arrival actions fire once. PlayOutroSequence also waits for this flag.
        /// </summary>
        private bool _hasReachedDest;
        private string _reachedDestBlackboardKey;
        private System.Action _reachedDesCallback;
        private const float kReachedDestDistThreshold = 0.1f;

        public void Start()
        {
            // Stays hidden until PlayIntroSequence activates it.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Snaps the cursor and the target together and passes a null spline, so Update sees no gap
        /// to close.
        /// </summary>
        public void ForceSetPosition(Vector3 pos)
        {
            _destPosition = pos;
            transform.position = _destPosition;
            _splineAnimatorTarget.transform.position = _destPosition;
            _splineAnimatorTarget.StartFollowingSpline(spline: null, loopSpline: false);
        }

        public void SetPathAndStartMoving(MapPath mapPath, bool isReverse, Action reachedDestCallback = null, string reachedDestBlackboardKey = null)
        {
            if (mapPath == null)
            {
                DebugPlayful.LogError("MapCursor::SetPathAndStartMoving() failed because mapPath is null!");
                return;
            }

            _hasReachedDest = false;
            _reachedDestBlackboardKey = reachedDestBlackboardKey;
            _reachedDesCallback = reachedDestCallback;

            _mapPath = mapPath;
            // In reverse the destination is the path's start and the spline runs from parameter 1
            // to 0.
            _destPosition = (isReverse) ? (mapPath.GetStartPosition()) : (mapPath.GetEndPosition());
            _splineAnimatorTarget.GoBackwards = isReverse;
            _splineAnimatorTarget.ResetTime();

            if (isReverse)
            {
                _splineAnimatorTarget.StartParam = 1f;
                _splineAnimatorTarget.EndParam = 0f;
            }
            else
            {
                _splineAnimatorTarget.StartParam = 0f;
                _splineAnimatorTarget.EndParam = 1f;
            }

            _splineAnimatorTarget.StartFollowingSpline(mapPath.Spline, loopSpline: false);

            // Releases the hold set by the intro, so Update starts moving the cursor.
            _hackLeaveInPlaceAfterIntro = false;
        }


        public enum IntroStyle { FromBook, FromMapNode };
        public System.Collections.IEnumerator PlayIntroSequence(Vector3 startingPos, IntroStyle style, 
            string reachedDestBlackboardKey = null)
        {
            IsPlayingExclusiveSequence = true;
            // The cursor is already at its destination, so it counts as arrived. An outro started
            // right after the intro does not wait, and the blackboard key is set immediately.
            _hasReachedDest = true;
            _hackLeaveInPlaceAfterIntro = true;

            gameObject.SetActive(true);

            _reachedDestBlackboardKey = reachedDestBlackboardKey;
            if (!string.IsNullOrEmpty(_reachedDestBlackboardKey))
            {
                SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(_reachedDestBlackboardKey, true, source: this);
            }

            transform.position = startingPos;
            _destPosition = startingPos;
            _splineAnimatorTarget.transform.position = _destPosition;
            _splineAnimatorTarget.StartFollowingSpline(spline: null, loopSpline: false);

            // -1 stays only for a style not listed in the switch.
            int introTrigger = -1;
            switch (style)
            {
                case IntroStyle.FromBook:
                    introTrigger = _animParamIntroFromBook;
                    break;
                case IntroStyle.FromMapNode:
                    introTrigger = _animParamIntroFromNode;
                    break;
            }
            _animator.SetTrigger(introTrigger);

            // Polls layer 0 once per frame. If the animator never reaches Idle, the coroutine
            // never ends and Update stays paused.
            while (_animator.GetCurrentAnimatorStateInfo(0).shortNameHash != _animStateIdle)
            {
                yield return null;
            }

            HasPlayedIntroSequence = true;
            IsPlayingExclusiveSequence = false;
        }

        /// <summary>
        /// Hashes are computed once and shared, so the animator calls avoid string lookups.
        /// </summary>
        static int _animStateIdle = Animator.StringToHash("Idle");
        static int _animStateExited = Animator.StringToHash("Exited");
        static int _animParamIdle = Animator.StringToHash("Idle");
        static int _animParamWalk = Animator.StringToHash("Walk");
        static int _animParamIntroFromBook = Animator.StringToHash("IntroFromBook");
        static int _animParamIntroFromNode = Animator.StringToHash("IntroFromNode");
        static int _animParamOutroIntoNode = Animator.StringToHash("OutroIntoNode");
        static int _animParamIsWalking = Animator.StringToHash("IsWalking");
        bool _hackLeaveInPlaceAfterIntro = true;

        public enum OutroStyle { IntoMapNode }
        public System.Collections.IEnumerator PlayOutroSequence(Vector3 startingPos, OutroStyle style)
        {
            // Waits for any walk in progress to arrive before starting the outro.
            while (!_hasReachedDest)
            {
                yield return null;
            }
            _hackLeaveInPlaceAfterIntro = false;
            IsPlayingExclusiveSequence = true;

            if (!string.IsNullOrEmpty(_reachedDestBlackboardKey))
            {
                SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(_reachedDestBlackboardKey, true, source: this);
            }

            transform.position = startingPos;
            _destPosition = startingPos;
            _splineAnimatorTarget.transform.position = _destPosition;
            _splineAnimatorTarget.StartFollowingSpline(spline: null, loopSpline: false);

            int outroTrigger = -1;
            switch (style)
            {
                case OutroStyle.IntoMapNode:
                    outroTrigger = _animParamOutroIntoNode;
                    break;
            }
            _animator.SetTrigger(outroTrigger);

            // Holds IsPlayingExclusiveSequence until the Exited state is reached.
            while (_animator.GetCurrentAnimatorStateInfo(0).shortNameHash != _animStateExited)
            {
                yield return null;
            }

            IsPlayingExclusiveSequence = false;
        }

        void Update()
        {
            if (IsPlayingExclusiveSequence)
            {
                return;
            }
            if (_hackLeaveInPlaceAfterIntro)
            {
                return;
            }

            if (_splineAnimatorTarget == null)
            {
                return;
            }

            // Interp towards spline position
            Vector3 destPos = _splineAnimatorTarget.transform.position;
            Vector3 normalizedVector_dest = (destPos - transform.position);
            float distVector_dest = normalizedVector_dest.magnitude;
            // The step is the gap times speed times frame time, so each frame covers a fixed share
            // of what remains. For example, a gap of 2, speed 5 and 0.02 s give a step of 0.2.
            // MoveTowards never overshoots, and unscaled time keeps the cursor moving when the
            // time scale is 0.
            transform.position = Vector3.MoveTowards(transform.position,
                destPos,
                distVector_dest * this._interpSpeed * Time.unscaledDeltaTime);

            // Detect if we reached dest
            Vector3 normalizedVector = (_destPosition - transform.position);
            float distVector = normalizedVector.magnitude;
            // Moving away clears the flag, so every new departure arms the arrival actions again.
            if (distVector > kReachedDestDistThreshold)
            {
                _hasReachedDest = false;
                _animator.SetBool(_animParamIsWalking, true);
            }
            else if( !_hasReachedDest )
            {
                _hasReachedDest = true;
                _animator.SetBool(_animParamIsWalking, false);

                if (!string.IsNullOrEmpty(_reachedDestBlackboardKey))
                {
                    SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(_reachedDestBlackboardKey, true, source: this);
                }

                if (_reachedDesCallback != null)
                {
                    _reachedDesCallback();
                }
            }
        }

        private void ResetAllAnimatorTriggers()
        {
            // Clears only the intro and outro triggers.
            _animator.ResetTrigger(_animParamIntroFromBook);
            _animator.ResetTrigger(_animParamIntroFromNode);
            _animator.ResetTrigger(_animParamOutroIntoNode);
        }
    }
}
