/*
 * Plays AnimationActionSequences one item at a time through the AnimationActionController on the
 * same GameObject. Each item runs in a DoAction coroutine that raises _waitLock and waits the
 * action's WaitBefore. It then fires the action at once, waits its WaitAfter and the item's own
 * WaitAfter, lowers the lock and queues the next step in _updateAction. Update runs that queued
 * step only when the lock is zero and playback is not paused. Waits count seconds, or music beats
 * in beat mode, and StopWaiting ends a timed wait early.
 */
using UnityEngine;
using System.Collections;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Events;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Sequences
{
    [RequireComponent(typeof(AnimationActionController))]
    public class AnimationActionSequenceController : MonoBehaviour
    {
        public bool IsPaused { get; private set; }

        [SerializeField]
        private bool _loopAfterLastSequence;
        [SerializeField]
        private bool _moveForwardOnMusicBeats;
        [SerializeField]
        private AnimationActionSequence[] _sequences;

        private AnimationActionSequence _currentSequence;
        private AnimationActionController _controller;

        private int _currentActionIndex;
        private int _currentSequenceIndex;

        /// <summary>
        /// Counts the running DoAction coroutines. While it is above zero, DoNextAction does
        /// nothing and DoNextSequence is put off through _wantsToDoNextSequence.
        /// </summary>
        private int _waitLock;
        private bool _waitingForDuration;
		private bool _wantsToDoNextSequence;
        private bool _hadBeat;

        /// <summary>
        /// DoAction queues the next step here, and Update runs and clears it. Keeping it here
        /// instead of calling it directly lets pausing and the lock hold playback.
        /// </summary>
        private System.Action _updateAction;
        private Coroutine _activeActionRoutine;

        /// <summary>
        /// A stopped coroutine never reaches its lock decrement, so the lock and the wait flag are
        /// reset here to keep later steps from being blocked.
        /// </summary>
        private void StopActionRoutine()
        {
            if (_activeActionRoutine != null)
            {
                StopCoroutine(_activeActionRoutine);
                _activeActionRoutine = null;
            }

            _waitLock = 0;
            _waitingForDuration = false;
        }

        public void SetMoveForwardOnMusicBeats(bool state)
        {
            _moveForwardOnMusicBeats = state;
        }

        /// <summary>
        /// Pause abandons the running item. Playback continues when DoNextAction or DoNextSequence
        /// is called, since both call Resume.
        /// </summary>
        public void Pause()
        {
            IsPaused = true;
            StopActionRoutine();
        }

        public void Resume()
        {
            IsPaused = false;
        }

        /// <summary>
        /// In beat mode each _hadBeat flag uses up one unit. Example: 2.5 beats ends after the
        /// third beat, as the value goes 2.5, 1.5, 0.5, -0.5. In time mode, StopWaiting clears
        /// _waitingForDuration and ends the wait early.
        /// </summary>
        private IEnumerator WaitForTimeOrBeats(float durationOrBeats)
        {
            if (_moveForwardOnMusicBeats)
            {
                while (durationOrBeats > 0)
                {
                    if (_hadBeat)
                    {
                        _hadBeat = false;
                        durationOrBeats -= 1;
                    }
                    else
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                _waitingForDuration = true;

                float endTime = Time.time + durationOrBeats;
                while (_waitingForDuration && Time.time < endTime)
                {
                    yield return null;
                }
            }
        }

        private IEnumerator DoAction(AnimationActionSequence.SequenceItem sequenceItem)
        {
            _waitLock += 1;

            AnimationAction action = _controller.GetAction(sequenceItem.ActionId);
            if (action != null)
            {
                if (action.ActivationAction.WaitBefore > 0)
                {
                    yield return StartCoroutine(WaitForTimeOrBeats(action.ActivationAction.WaitBefore));
                }

                // An exception from the action is logged and caught, so the lock is still released
                // and the sequence carries on.
                try
                {
                    _controller.DoActionImmediate(sequenceItem.ActionId);
                }
                catch (System.Exception e)
                {
                    DebugPlayful.LogError("Caught exception in DoAction on AnimationActionSequenceController!");
                    DebugPlayful.LogException(e);
                }

                if (action.ActivationAction.WaitAfter > 0)
                {
                    yield return StartCoroutine(WaitForTimeOrBeats(action.ActivationAction.WaitAfter));
                }
                else if (action.ActivationAction.WaitAfter < 0)
                {
                    // A negative WaitAfter waits with no time limit until StopWaiting is called.
                    _waitingForDuration = true;
                    while (_waitingForDuration)
                    {
                        yield return null;
                    }
                }
            }

            if (sequenceItem.WaitAfter > 0)
            {
                yield return StartCoroutine(WaitForTimeOrBeats(sequenceItem.WaitAfter));
            }

            _waitLock -= 1;

			// A DoNextSequence request that arrived while this item ran takes effect now, in place
			// of the next action.
			if (_wantsToDoNextSequence)
			{
				_updateAction = DoNextSequence;
			}
			else
			{
            	_updateAction = DoNextAction;
			}
        }

        public void StopWaiting()
        {
            _waitingForDuration = false;
        }

        public void DoNextAction()
        {
            Resume();
            if (_waitLock > 0)
            {
                return;
            }

            if (_currentSequence == null)
            {
                if (_currentSequenceIndex < _sequences.Length)
                {
                    _currentSequence = _sequences[_currentSequenceIndex];
                    _currentSequenceIndex = 0;
                }
            }

            if (_currentSequence != null)
            {
                // After DoNextSequence the index is -1, so the first call moves to item 0. Past
                // the last item, a looping sequence wraps to 0; otherwise the next sequence
                // starts.
                _currentActionIndex++;
                if (_currentActionIndex >= _currentSequence.SequenceItemCount)
                {
                    if (_currentSequence.ShouldLoopSequence)
                    {
                        _currentActionIndex = 0;
                    }
                    else
                    {
                        DoNextSequence();
                        return;
                    }
                }

                if (_currentActionIndex < _currentSequence.SequenceItemCount)
                {
                    // Any previous routine is stopped first, which resets the lock and wait flags
                    // before the new item raises the lock.
                    StopActionRoutine();
                    _activeActionRoutine = StartCoroutine(DoAction(_currentSequence.GetSequenceItem(_currentActionIndex)));
                }
            }
        }

        public void DoNextSequence()
        {
            Resume();
            if (_waitLock > 0)
            {
                _wantsToDoNextSequence = true;
                return;
            }

            _wantsToDoNextSequence = false;
            _currentSequenceIndex++;

            // Example with 3 sequences: the index goes from 2 to 3. With looping it wraps to 0;
            // otherwise _currentSequence becomes null and DoNextAction runs nothing.
            if (_loopAfterLastSequence && _currentSequenceIndex >= _sequences.Length)
            {
                _currentSequenceIndex = 0;
            }

            if (_currentSequenceIndex < _sequences.Length)
            {
                _currentSequence = _sequences[_currentSequenceIndex];
            }
            else
            {
                _currentSequence = null;
            }

            _currentActionIndex = -1;
            DoNextAction();
        }

        private void OnMusicBeat()
        {
            // Beats during a game pause are ignored. A beat that arrives while nothing is waiting
            // stays pending until the next beat wait uses it.
            if (_moveForwardOnMusicBeats && !TimeController.IsGamePaused())
            {
                _hadBeat = true;
            }
        }

        private void Update()
        {
            if (_waitLock == 0 && _updateAction != null && !IsPaused)
            {
                System.Action action = _updateAction;
                _updateAction = null;
                action();
            }
        }

        private void Start()
        {
            GlobalEvents.Node.RegisterEventHandler("ON_MUSIC_BEAT", OnMusicBeat);
            _controller = GetComponent<AnimationActionController>();

            // Starting at -1 makes the increment in DoNextSequence land on sequence 0. If a
            // sequence is flagged to be skipped to on start, the first such one in the array is
            // used instead.
            _currentSequenceIndex = -1;

            for (int i = 0; i < _sequences.Length; ++i)
            {
                if (_sequences[i].ShouldSkipToThisSequenceOnStart)
                {
                    SkipToSequence(i);
                    return;
                }
            }

            DoNextSequence();
        }

        public void SkipToSequence(int sequence)
        {
            // Setting the index one below the target lets the increment in DoNextSequence land on
            // it. The lock, the queued step and the wait flags are cleared so nothing left from
            // the previous item blocks or runs.
            _currentSequenceIndex = sequence - 1;
            _waitLock = 0;
            _updateAction = null;
            _waitingForDuration = false;
            _hadBeat = false;
            DoNextSequence();
        }

        private void OnDestroy()
        {
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RemoveEventHandler("ON_MUSIC_BEAT", OnMusicBeat);
            }
        }
    }
}
