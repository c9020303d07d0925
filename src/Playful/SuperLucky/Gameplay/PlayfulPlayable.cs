using Playful.Unity.Debug;
using System;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay
{
    /// <summary>
    /// A cross between Unity's playable system and an Animator state.
    /// Allows the playing of a "loop" that can play forward and backwards.
    /// </summary>
    public abstract class PlayfulPlayable : MonoBehaviour
    {
        protected enum InitializeResult
        {
            Success,
            InvalidSetup,
            UnkownError
        }

        protected enum PlayableEvent
        {
            PlayForward,
            PlayBackward,
            Finished,
            Loop,
            PingPong,
            Stopped
        }

        public enum PlayDirectionType
        {
            Forward,
            Backward
        }

        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _initialPlayCursorPosition = 0.0f;

        private PlayDirectionType _playDirection = PlayDirectionType.Backward;
        private PlayDirectionType _previousPlayDirection = PlayDirectionType.Backward;

        private bool _initialized = false;
        private Action _cachedAction = null;

        private float _currentTime = 0.0f;
        private bool _isPlaying = false;

        #region Properties
        public bool IsPlayingForward => _playDirection == PlayDirectionType.Forward;

        public PlayDirectionType PlayDirection
        {
            get { return _playDirection; }
            private set
            {
                _previousPlayDirection = _playDirection;
                _playDirection = value;
            }
        }

        /// <summary>
        /// This value can be overridden to handle the updating of this playable
        /// If this is set to not update in fixed, then the playable will be
        /// ticked from the Update in the playable's manager
        /// </summary>
        public virtual bool UseFixedUpdate => false;

        /// <summary>
        /// This value allows respecting the timeScale when the playable is ticked
        /// </summary>
        public virtual bool RespectTimeScale => true;

        public PlayDirectionType PreviousPlayDirection => _previousPlayDirection;

        public float CurrentTime => _currentTime;

        public bool Initialized => _initialized;
        #endregion

        #region Unity Messages
        private void Awake()
        {
            if (!_initialized)
            {
                InitializeResult result = Initialize();
                if(result == InitializeResult.Success)
                {
                    _initialized = true;

                    // If another object is trying to read from this playable before Awake has been called, we need
                    // to call the cached action when Awake is called to ensure it is properly setup.
                    _cachedAction?.Invoke();
                }
            }
        }

        private void Start()
        {
            // We only want to override the play cursor in the start method to
            // ensure all Awake calls and any mutating methods can be pre-called
            // before we modify the current time.
            if(_initialized)
            {
                OverrideUpdateProgress(_initialPlayCursorPosition);
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private void OnDestroy()
        {
            Stop();
        }
        #endregion

        protected abstract InitializeResult Initialize();
        protected abstract float GetPlayableDuration();
        protected virtual bool IsLoopingOrPingPongingPlayable() { return false; }

        /// <summary>
        /// Returns the value 0-1 of progress to completion on playback.
        /// Useful for syncing play head position or any other updates that need progress.
        /// </summary>
        public float GetCurrentNormalizedTime()
        {
            // Divides by the duration with no zero guard, unlike Tick, so a playable whose
            // duration is zero does not yield a value in the 0-1 range here.
            return _currentTime / GetPlayableDuration();
        }

        public void Tick(float dt)
        {
            // Time runs backwards while the direction is Backward, so the same dt either advances
            // or rewinds the cursor.
            _currentTime += dt * ((_playDirection == PlayDirectionType.Forward) ? 1.0f : -1.0f);
            float duration = GetPlayableDuration();

            Action onPlayableEvent = null;
            // Overshoot is detected before the clamp below; once clamped, _currentTime can no
            // longer show that the end was passed.
            if (IsPlayingForward && _currentTime > duration)
            {
                onPlayableEvent = OnPlayableFinished;
            }
            else if (!IsPlayingForward && _currentTime < 0.0f)
            {
                onPlayableEvent = OnPlayableFinished;
            }
            // Clamped to 0..duration. For example, with duration 2 and time 1.9, a forward tick of
            // 0.3 gives 2.2, which becomes 2 and raises Finished.
            _currentTime = Mathf.Clamp(_currentTime, 0.0f, duration);

            // Updates the normalized playback position
            float normalizedSampleTime = duration <= 0 ? 0.0f : _currentTime / duration;
            UpdateProgressDerived(normalizedSampleTime);

            // The event is raised only after the derived class has sampled the clamped end pose,
            // so Finished handlers see the final state.
            onPlayableEvent?.Invoke();
        }

        public void OverrideUpdateProgress(float normalizedSampleTime)
        {
            // The cursor is set directly with no clamp and no events, so a value outside 0-1
            // leaves _currentTime outside the playable range.
            _currentTime = GetPlayableDuration() * normalizedSampleTime;
            UpdateProgressDerived(normalizedSampleTime);
        }

        protected virtual void UpdateProgressDerived(float normalizedSampleTime)
        {
            // No-op unless implemented by derived, which sets animation state or 
            // performs transformation of this game object based on the time
        }

        public void PlayForward()
        {
            if(!_initialized)
            {
                // Before Awake succeeds, only the latest requested call is kept and replayed once
                // initialization finishes; earlier requests are dropped.
                _cachedAction = PlayForward;
                return;
            }

            // Disabled or inactive playables ignore play requests, since OnDisable would stop them
            // again.
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }

            // A repeat request in the current direction is ignored, so the manager is not asked
            // twice and the event is not reposted.
            if (_isPlaying && PlayDirection == PlayDirectionType.Forward)
                return;


            // The manager registers the playable before the event sets _isPlaying and the
            // direction.
            PlayfulPlayableManager.PlayPlayable(this);
            PostPlayableEvent(PlayableEvent.PlayForward);
        }

        public void PlayBackwards()
        {
            if (!_initialized)
            {
                _cachedAction = PlayBackwards;
                return;
            }

            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }

            if (_isPlaying && _playDirection == PlayDirectionType.Backward)
                return;

            PlayfulPlayableManager.PlayPlayable(this);
            PostPlayableEvent(PlayableEvent.PlayBackward);
        }

        public void Stop()
        {
            if (!_initialized)
            {
                _cachedAction = Stop;
                return;
            }

            // Stop is a no-op when not playing, which keeps OnDisable and OnDestroy from touching
            // the manager twice.
            if (!_isPlaying)
                return;

            PlayfulPlayableManager.StopPlayable(this);
            PostPlayableEvent(PlayableEvent.Stopped);
        }

        #region Public Utility Functions
        public void ToggleDirection()
        {
            if (!_initialized)
            {
                _cachedAction = ToggleDirection;
                return;
            }

            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }

            // Direction is read even when the playable is stopped, so toggling an idle playable
            // starts it opposite to its last direction.
            if (IsPlayingForward)
            {
                PlayBackwards();
            }
            else
            {
                PlayForward();
            }
        }

        public void ResetPlayableToForwardStart()
        {
            if (!_initialized)
            {
                _cachedAction = ResetPlayableToForwardStart;
                return;
            }

            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }

            // Only the time is reset here; playback state is unchanged, and the derived class
            // snaps its pose in the hook below.
            _currentTime = 0.0f;
            ResetToForwardStartDerived();
        }

        public void ResetPlayableToBackwardStart()
        {
            if (!_initialized)
            {
                _cachedAction = ResetPlayableToBackwardStart;
                return;
            }

            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }

            _currentTime = GetPlayableDuration();
            ResetToBackwardStartDerived();
        }
        #endregion

        protected virtual void ResetToForwardStartDerived()
        {
            // No-op, unless this playable needs to "snap" to it's starting position.
        }

        protected virtual void ResetToBackwardStartDerived()
        {
            // No-op, unless this playable needs to "snap" to it's end position.
        }

        private void OnPlayableFinished()
        {
            PostPlayableEvent(PlayableEvent.Finished);
            // Finished has just cleared _isPlaying, so this runs unless a derived OnPlayableEvent
            // restarted playback, for example by looping.
            if (!_isPlaying)
            {
                // Remove from manager
                PlayfulPlayableManager.StopPlayable(this);
            }
        }

        protected void PostPlayableEvent(PlayableEvent playableEvent)
        {
            OnPlayableEvent(playableEvent);
        }

        protected virtual void OnPlayableEvent(PlayableEvent playableEvent)
        {
            switch (playableEvent)
            {
                case PlayableEvent.PlayBackward:
                    _isPlaying = true;
                    // The setter records the old direction in PreviousPlayDirection before
                    // overwriting it.
                    PlayDirection = PlayDirectionType.Backward;
                    break;
                case PlayableEvent.PlayForward:
                    _isPlaying = true;
                    PlayDirection = PlayDirectionType.Forward;
                    break;
                case PlayableEvent.Stopped:
                case PlayableEvent.Finished:
                    _isPlaying = false;
                    // Re-clamped because Stop can arrive after OverrideUpdateProgress has placed
                    // the time outside the range.
                    _currentTime = Mathf.Clamp(_currentTime, 0.0f, GetPlayableDuration());
                    break;
                case PlayableEvent.PingPong:
                    // Toggle playback direction.
                    PlayDirection = PlayDirection == PlayDirectionType.Forward ? PlayDirectionType.Backward : PlayDirectionType.Forward;
                    break;
                default:
                    break;
            }
        }
    }

}
