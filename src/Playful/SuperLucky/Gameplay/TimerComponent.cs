/*
 * Plays through a list of timed events, each of which sends shared triggers and stimulates shared
 * triggerables when playback passes its time, forward or backward. Initialize sorts the events by
 * time, and the last event's time becomes the playable duration. On each progress update the base
 * class reports a normalized time. TriggerTimers turns it into seconds and fires every event
 * crossed since the last update, tracking the last fired event in _currentTimerIndex. Playback
 * events from the base class send the begin, end and stop triggers, adjust the index when the
 * direction flips and restart playback when looping.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Triggerable;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay
{
    public class TimerComponent : PlayfulPlayable
    {
        /// <summary>
        /// One timed entry, made of a shared trigger name and a triggerable. Each of the two can
        /// have a separate target that is used only when playing backward.
        /// </summary>
        [Serializable]
        public class TimerEvent
        {
            [SerializeField] private float _time = 0f;
            [SerializeField] private bool _separateTriggerForPlayBackwards;
            [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] private string _sharedTrigger;
            [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] private string _playBackwardsSharedTrigger;

            
            
            [SerializeField] private bool _separateSharedTriggerableForPlayBackwards;
            [SerializeField, Tooltip("Synapse to send a Manual Trigger")] private LuckySharedTriggerable _sharedTriggerable;
            [SerializeField] private LuckySharedTriggerable _playBackwardsSharedTriggerable;

            /// <summary>
            /// Set to Time.time whenever the event fires, and holds -10 until then.
            /// </summary>
            private float _lastTriggerTime = -10f;

            public float Time
            {
                get => _time;
                set => _time = value; 
            }

            public float LastTriggerTime
            {
                get { return _lastTriggerTime; }
            }

            /// <summary>
            /// Builds a multi-line summary. 'FB:' marks a target used in both directions. 'F:'
            /// marks one used only forward when a separate backward target is set, and 'B:' then
            /// marks that backward target. For example, a single trigger gives a time header, a
            /// divider, 'FB: name' and a closing divider.
            /// </summary>
            public override string ToString()
            {
                StringBuilder str = new StringBuilder();
                str.AppendLine($"Time {_time}s:");
                str.AppendLine("------------------------------");
                
                bool appendedTrigger = false;
                
                if (!string.IsNullOrEmpty(_sharedTrigger))
                {
                    if (_separateTriggerForPlayBackwards)
                    {
                        str.Append("F: ");
                    }
                    else
                    {
                        str.Append("FB: ");
                    }
                    
                    str.AppendLine(_sharedTrigger);
                    appendedTrigger = true;
                }
                
                if (_separateTriggerForPlayBackwards && !string.IsNullOrEmpty(_playBackwardsSharedTrigger))
                {
                
                    str.Append("B: ");
                    str.AppendLine(_playBackwardsSharedTrigger);
                    appendedTrigger = true;
                }
                
                
                
                if (appendedTrigger)
                {
                    str.AppendLine("------------------------------");
                }
                if (_sharedTriggerable != null)
                {
                    if (_separateSharedTriggerableForPlayBackwards)
                    {
                        str.Append("F: ");
                    }
                    else
                    {
                        str.Append("FB: ");
                    }
                    
                    str.AppendLine(_sharedTriggerable.ToString());
                    
                }
                if (_separateSharedTriggerableForPlayBackwards && _playBackwardsSharedTriggerable != null)
                {
                    str.Append("B: ");
                    str.AppendLine(_playBackwardsSharedTriggerable.ToString());
                }

                return str.ToString();
            }

            private void ToggleSeparateSharedTriggerForPlaybackwards()
            {
                _separateTriggerForPlayBackwards = !_separateTriggerForPlayBackwards;
            }
            
            private void ToggleSeparateSharedTriggerableForPlaybackwards()
            {
                _separateSharedTriggerableForPlayBackwards = !_separateSharedTriggerableForPlayBackwards;
            }
            
            /// <summary>
            /// Records the fire time, then sends the trigger name and stimulates the triggerable.
            /// Each of these picks its backward target only when that target is set apart and
            /// playback runs backward.
            /// </summary>
            public void TriggerEvent(GameObject go, PlayDirectionType playDirection)
            {
                _lastTriggerTime = UnityEngine.Time.time;
                TriggerCustomEvent(playDirection, go);
                TriggerSharedTriggerable(playDirection);
            }

            public void Init(GameObject go)
            {
            }

            private void TriggerCustomEvent(PlayDirectionType playDirection, GameObject go)
            {
                if (_separateTriggerForPlayBackwards && playDirection == PlayDirectionType.Backward)
                {
                    SharedTrigger.Send(_playBackwardsSharedTrigger, go, ClockworkTriggerType.Manual);
                }
                else
                {
                    SharedTrigger.Send(_sharedTrigger, go, ClockworkTriggerType.Manual);
                }
            }
            
            private void TriggerSharedTriggerable(PlayDirectionType playDirection)
            {
                SharedTriggerable triggerable = _sharedTriggerable;
                if (_separateSharedTriggerableForPlayBackwards && playDirection == PlayDirectionType.Backward)
                {
                    triggerable = _playBackwardsSharedTriggerable;
                }

                // An unassigned triggerable is skipped, whereas the trigger name is sent without
                // such a check.
                if (triggerable != null)
                {
                    triggerable.TryStimulate();
                }
            }
        }

        public enum TimerAdjustmentType
        {
            PlayForward,
            PlayBackward,
            Stop,
            Reset,
            TogglePlaybackDirection,
            SetLooping,
        }

        /// <summary>
        /// Kept in inspector order; playback uses the time-sorted copy in _sortedTimers.
        /// </summary>
        [SerializeField] private List<TimerEvent> _timers = new List<TimerEvent>();

        [SerializeField, SharedTrigger(VisualLinkType.Trigger)] private string _onPlayForwardBegin;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)] private string _onPlayBackwardBegin;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)] private string _onPlayForwardEnd;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)] private string _onPlayBackwardEnd;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)] private string _onStop;
        [SerializeField] private bool _loopTimer = false;
        
        private readonly List<TimerEvent> _sortedTimers = new List<TimerEvent>();
        /// <summary>
        /// Index of the last event fired in the current direction, ranging from -1 (before the
        /// first) to Count (after the last). The next candidate is this index plus one when playing
        /// forward and minus one when playing backward.
        /// </summary>
        private int _currentTimerIndex = 0;
        private bool _wasChanged;

        protected override float GetPlayableDuration()
        {
            // With events at 1, 4 and 2.5 seconds the duration is 4; with no events it is 0.
            return _sortedTimers.Count > 0 ? _sortedTimers[_sortedTimers.Count - 1].Time : 0;
        }

        protected override InitializeResult Initialize()
        {
            InitializeTimers();
            
            return InitializeResult.Success;
        }

        private void InitializeTimers()
        {
            for (int i = 0; i < _timers.Count; i++)
            {
                _timers[i].Init(gameObject);
            }

            _sortedTimers.Clear();
            _sortedTimers.AddRange(_timers);
            // List.Sort is not stable, so events with equal times may fire in either order.
            _sortedTimers.Sort((a, b) => a.Time.CompareTo(b.Time));
        }

        public void SetLooping(bool loop)
        {
            // Read when playback finishes, so a change takes effect at the next end.
            _loopTimer = loop;
        }
        
        protected override void UpdateProgressDerived(float normalizedSampleTime)
        {
            // Converts progress to seconds: a duration of 4 at 0.5 gives 2.
            float nextTime = GetPlayableDuration() * normalizedSampleTime;
            
            TriggerTimers(nextTime, IsPlayingForward);
            
            if (_wasChanged)
            {
                return;
            }
        }

        private void TriggerTimers(float nextTime, bool forward)
        {
            _wasChanged = false;
            
            // Checks one neighbour at a time and recurses after each firing, so every event
            // crossed in one update fires in order.
            int add = forward ? 1 : -1;
            int nextTimerIndex = _currentTimerIndex + add;
            if (nextTimerIndex < 0 || nextTimerIndex >= _sortedTimers.Count)
            {
                // Past either end the index parks at -1 or Count, so the next check in the
                // opposite direction starts at the first or last event.
                _currentTimerIndex = Mathf.Clamp(nextTimerIndex, -1, _sortedTimers.Count);
                return;
            }
            
            TimerEvent nextEvent = _sortedTimers[nextTimerIndex];
            // Forward example with events [1, 2.5, 4], index -1 and nextTime 3: 1 fires (index 0),
            // 2.5 fires (index 1), and 4 is not yet reached, so it stops. Backward from index 3 at
            // nextTime 3: 4 fires (index 2), and 2.5 is below 3, so it stops.
            if ((forward && nextTime >= nextEvent.Time) || (!forward && nextTime <= nextEvent.Time))
            {
                nextEvent.TriggerEvent(gameObject, PlayDirection);
                if (_wasChanged)
                {
                    return;
                }
                
                _currentTimerIndex = nextTimerIndex;
                TriggerTimers(nextTime, forward);
            }
        }
        
        protected override void OnPlayableEvent(PlayableEvent playableEvent)
        {
            base.OnPlayableEvent(playableEvent);

            switch (playableEvent)
            {
                case PlayableEvent.PlayForward:
                    // After backward play the index points at the last event passed going down,
                    // and stepping back one lets that event fire again going up. With events [1,
                    // 2.5, 4] and index 2 (4 fired backward), the index becomes 1 and 4 is checked
                    // next; without this step, 4 would be skipped.
                    if (PreviousPlayDirection == PlayDirectionType.Backward)
                    {
                        _currentTimerIndex = Mathf.Clamp(_currentTimerIndex - 1, -1, _sortedTimers.Count);
                    }

                    // The PlayForward event checks IsPlayingForward again and can send the
                    // backward begin trigger. The PlayBackward event sends the backward begin trigger.
                    if (IsPlayingForward)
                    {
                        SharedTrigger.Send(
                            _onPlayForwardBegin, 
                            gameObject, 
                            ClockworkTriggerType.Manual
                        );
                    }
                    else
                    {
                        SharedTrigger.Send(
                            _onPlayBackwardBegin, 
                            gameObject, 
                            ClockworkTriggerType.Manual
                        );
                    }
                    break;
                case PlayableEvent.PlayBackward:
                    // This mirrors the forward case. With 1 and 2.5 fired forward (index 1), the
                    // index becomes 2, so 2.5 is checked next going backward.
                    if (PreviousPlayDirection == PlayDirectionType.Forward)
                    {
                        _currentTimerIndex = Mathf.Clamp(_currentTimerIndex + 1, -1, _sortedTimers.Count);
                    }
                    SharedTrigger.Send(
                        _onPlayBackwardBegin, 
                        gameObject, 
                        ClockworkTriggerType.Manual
                    );
                    break;
                case PlayableEvent.Stopped:
                    SharedTrigger.Send(
                        _onStop, 
                        gameObject, 
                        ClockworkTriggerType.Manual
                    );
                    break;
                case PlayableEvent.Finished:
                    if (IsPlayingForward)
                    {
                        SharedTrigger.Send(
                            _onPlayForwardEnd, 
                            gameObject, 
                            ClockworkTriggerType.Manual
                        );
                        // Looping restarts playback in the same direction after a reset to its
                        // start.
                        if (_loopTimer)
                        {
                            ResetPlayableToForwardStart();
                            PlayForward();
                        }
                    }
                    else
                    {
                        SharedTrigger.Send(
                            _onPlayBackwardEnd, 
                            gameObject, 
                            ClockworkTriggerType.Manual
                        );
                        if (_loopTimer)
                        {
                            ResetPlayableToBackwardStart();
                            PlayBackwards();
                        }
                    }
                    break;
            }
        }

        protected override void ResetToForwardStartDerived()
        {
            // -1 makes the first sorted event the next one checked when playing forward.
            _currentTimerIndex = -1;
        }

        protected override void ResetToBackwardStartDerived()
        {
            // With no events the index is left as it is; TriggerTimers then only clamps it, since
            // nothing can fire.
            if (_sortedTimers.Count == 0)
            {
                return;
            }
            
            _currentTimerIndex = _sortedTimers.Count;
        }
    }
}
