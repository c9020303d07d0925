/*
 * Reacts to one Transforminator's instruction events by playing or stopping audio and stimulating
 * triggerables. On enable it subscribes for each event type that its filters name. Each incoming
 * event is checked against every filter's instruction type, event type, name, progress threshold
 * and direction hint. A filter that matches runs its audio action and triggerable, then records
 * the instruction id so it does not fire again for that instruction. Started sounds are kept by
 * event name, so a later Stop filter can fade them out.
 */
using Playful.SuperLucky.Audio;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Triggerable;
using Playful.Unity.Audio;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Playful.Unity.DesignerTools
{
    /// <summary>
    /// Listens to the Transforminator assigned in the inspector; with none assigned it never
    /// subscribes.
    /// </summary>
    public class TransforminatorEventListener : MonoBehaviour
    {
        /// <summary>
        /// One rule mapping a kind of instruction event to an audio start or stop and an optional
        /// triggerable.
        /// </summary>
        [Serializable]
        public class InstructionEventFilter
        {
            public enum AudioEventBehavior
            {
                Start,
                Stop
            }

            [SerializeField]
            private TransforminatorInstruction.InstructionType _instructionType;
            public TransforminatorInstruction.InstructionType InstructionType => _instructionType;
            [SerializeField]
            private TransforminatorInstructionEvent.EventType _eventType;
            public TransforminatorInstructionEvent.EventType EventType => _eventType;
            [SerializeField]
            private TransforminatorInstruction.DirectionHint _directionHint;
            public TransforminatorInstruction.DirectionHint DirectionHint => _directionHint;
            [SerializeField]
            private string _instructionName;
            public string InstructionName => _instructionName;
            /// <summary>
            /// Only used for Update events, which pass once the instruction's progress reaches this
            /// fraction.
            /// </summary>
            [Range(0, 1)]
            [SerializeField]
            private float _progress;
            public float Progress => _progress;
            [SerializeField]
            private LuckySharedTriggerable _sharedTriggerable;
            public LuckySharedTriggerable Triggerable => _sharedTriggerable;
            /// <summary>
            /// Written each time the filter fires.
            /// </summary>
            [SerializeField]
            private float _lastTriggeredTime;
            public float LastTriggeredTime
            {
                get { return _lastTriggeredTime; }
                set { _lastTriggeredTime = value; }
            }
            /// <summary>
            /// Starts at −1, which no issued instruction id uses, so a fresh filter can match any
            /// instruction.
            /// </summary>
            [NonSerialized]
            public int LastInstructionIdTriggeredOn = -1;
            [SerializeField]
            private AK.Wwise.Event _audioEvent;
            public AK.Wwise.Event AudioEvent => _audioEvent;
            [SerializeField]
            private string _audioEventName;
            public string AudioEventName => _audioEventName;
            [SerializeField]
            private AudioEventBehavior _audioEventBehavior;
            public AudioEventBehavior EventBehavior => _audioEventBehavior;
            /// <summary>
            /// Fade duration passed when this filter stops its sound.
            /// </summary>
            [SerializeField]
            private float _stopTime = 0.1f;
            public float StopTime => _stopTime;
        }

        [SerializeField]
        private Transforminator _targetTransforminator;
        [SerializeField]
        private InstructionEventFilter[] _instructionEventFilter;

        private Transform _listenerTransform;
        private const float AudioRangeSqrd = 22500f; // 150 squared

        /// <summary>
        /// First started audio object per event name, used to look up and stop that sound later.
        /// </summary>
        private Dictionary<string, PlayfulAudioObject> _activeSoundObjects = new Dictionary<string, PlayfulAudioObject>();

        /// <summary>
        /// The HashSet removes duplicates, so each event type is registered once even when several
        /// filters share it.
        /// </summary>
        private void OnEnable()
        {
            if (_targetTransforminator != null)
            {
                HashSet<TransforminatorInstructionEvent.EventType> setOfEvents = new HashSet<TransforminatorInstructionEvent.EventType>();
                for (int i = 0; i < _instructionEventFilter.Length; i++)
                {
                    setOfEvents.Add(_instructionEventFilter[i].EventType);
                }

                _targetTransforminator.RegisterForEvents(this, setOfEvents.ToArray());
            }
        }

        private void OnDisable()
        {
            if (_targetTransforminator != null)
            {
                HashSet<TransforminatorInstructionEvent.EventType> setOfEvents = new HashSet<TransforminatorInstructionEvent.EventType>();
                for (int i = 0; i < _instructionEventFilter.Length; i++)
                {
                    setOfEvents.Add(_instructionEventFilter[i].EventType);
                }

                _targetTransforminator.UnregisterForEvents(this, setOfEvents.ToArray());
            }
        }

        private void OnDestroy()
        {
            if (_targetTransforminator != null)
            {
                // Unregisters from all three event types whatever the filters name; removing a
                // listener that is not in a list has no effect.
                _targetTransforminator.UnregisterForEvents(this, TransforminatorInstructionEvent.EventType.Start, TransforminatorInstructionEvent.EventType.Stopped, TransforminatorInstructionEvent.EventType.Update);
            }
        }

        public void OnInstructionEvent(TransforminatorInstructionEvent e)
        {
            IterateOverValidFiltersForEvent(e, TriggerFilter);
        }

        /// <summary>
        /// Calls cb for each filter that matches the event and has not already fired for this
        /// instruction id.
        /// </summary>
        private void IterateOverValidFiltersForEvent(TransforminatorInstructionEvent e, Action<InstructionEventFilter, TransforminatorInstructionEvent> cb)
        {
            for (int i = 0; i < _instructionEventFilter.Length; i++)
            {
                // The id guard stops an Update filter from firing again on every later tick once
                // its progress threshold is met.
                if (_instructionEventFilter[i].LastInstructionIdTriggeredOn != e.InstructionId &&
                    _instructionEventFilter[i].EventType == e.Type &&
                    _instructionEventFilter[i].InstructionType == e.Instruction.Type)
                {
                    // An empty name matches any instruction; otherwise names are compared
                    // ordinally, ignoring case.
                    if (string.IsNullOrEmpty(_instructionEventFilter[i].InstructionName) ||
                         string.Compare(_instructionEventFilter[i].InstructionName, e.Instruction.Name,
                             StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (e.Type == TransforminatorInstructionEvent.EventType.Update &&
                            e.Progress < _instructionEventFilter[i].Progress)
                        {
                            continue;
                        }

                        // Inherit matches any direction; any other hint has to equal the direction
                        // that the instruction reports.
                        if (_instructionEventFilter[i].DirectionHint == TransforminatorInstruction.DirectionHint.Inherit)
                        {
                            cb(_instructionEventFilter[i], e);
                        }
                        else
                        {
                            if(_instructionEventFilter[i].DirectionHint == e.Instruction.GetDirectionHint())
                            {
                                cb(_instructionEventFilter[i], e);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plays or stops audio, then stimulates the triggerable, then marks the filter as fired
        /// for this instruction.
        /// </summary>
        private void TriggerFilter(InstructionEventFilter filter, TransforminatorInstructionEvent e)
        {
            // Play audio
            switch (filter.EventBehavior)
            {
                case InstructionEventFilter.AudioEventBehavior.Start:
                    PlayAudio(filter.AudioEventName, this._targetTransforminator.transform);
                    break;
                case InstructionEventFilter.AudioEventBehavior.Stop:
                    StopAudio(filter.AudioEventName, filter.StopTime);
                    break;
            }



            // Send Notify if there's a triggerable associated
            if (filter.Triggerable != null)
            {
                filter.Triggerable.TryStimulate();
            }

            filter.LastTriggeredTime = Time.time;
            filter.LastInstructionIdTriggeredOn = e.InstructionId;
        }

        /// <summary>
        /// Caches the listener once found; while it stays null, every call retries the camera
        /// lookup.
        /// </summary>
        private Transform GetListenerTransform()
        {
            if (_listenerTransform == null && CameraManager.Instance != null)
            {
                FramingCamera camera = CameraManager.Instance.GetFlatScreenCamera();
                if (camera != null && camera.MyListener != null)
                {
                    _listenerTransform = camera.MyListener.transform;
                }
            }

            return _listenerTransform;
        }

        /// <summary>
        /// Sound plays on the Transforminator's transform, not on this listener's.
        /// </summary>
        private void PlayAudio(string eventName, Transform audioTarget)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            Transform listenerPosition = GetListenerTransform();

            // UI targets always play. World targets are skipped only when a listener is known and
            // more than 150 units away.
            if (!(audioTarget is RectTransform))
            {
                if (listenerPosition != null)
                {
                    // only play 3D audio when player is within the audio range
                    if ((listenerPosition.position - audioTarget.position).sqrMagnitude > AudioRangeSqrd)
                    {
                        return;
                    }
                }
            }

            PlayfulAudioObject audioObject;
            PlayfulAudio.PostEventAttached(eventName, audioTarget.transform, out audioObject);

            if (audioObject != null)
            {
                // If a sound under this name is already tracked, the new one is not recorded, so
                // Stop only reaches the first.
                if (!_activeSoundObjects.ContainsKey(eventName))
                {
                    _activeSoundObjects.Add(eventName, audioObject);
                }
            }
        }

        /// <summary>
        /// The entry is removed even when the sound has already ended.
        /// </summary>
        private void StopAudio(string eventName, float fadeDuration)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            PlayfulAudioObject audioObject;
            if (_activeSoundObjects.TryGetValue(eventName, out audioObject))
            {
                // Only stops the object if it is still active and still plays this same event.
                if (audioObject.IsActive() && audioObject.EventName == eventName)
                {
                    audioObject.Stop(fadeDuration);
                }
                _activeSoundObjects.Remove(eventName);
            }
        }
    }
}
