using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Playful.Unity.Debug;
using Playful.SuperLucky.Timeline;
using System;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky.EditorHelpers;
using Playful.Unity.Events;

namespace Playful.SuperLucky.Sequences {
    /// <summary>
    /// Plays each step's timeline in list order, skipping steps whose requirements are not met,
    /// then fires the completion trigger.
    /// </summary>
    public class TimelineSequence : MonoBehaviour {
        [System.Serializable]
        public class Step {
            public TimelineHelper TimelineHelper;
            /// <summary>
            /// A null list skips the requirement check entirely, so the step always plays.
            /// </summary>
            public List<GameProgressRequirement> Requirements = null; // Note that it's smart to set an actual value and not leave it as null.
            public bool EnsureAllComponentsEnabledBeforePlay = true;
        }
        
        [SerializeField] List<Step> _steps = new List<Step>();
        
        [Tooltip("The trigger to kick off the playing of all the Timelines")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)] string _startSequenceTrigger;
        [Tooltip("The trigger we'll fire after all Timelines are finished")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] string _sequenceCompleteTrigger;
        
        int _currStepID = 0;
        Action<int> _onStepFinishedCallback = null;
        Action _onSequenceFinishCallback = null;

        void Start() {
            SharedTrigger.Listen(this, () => { StartSequence(); }, _startSequenceTrigger);
        }

        /// <summary>
        /// Clears the active-cutscene entry if the object is disabled mid-sequence, since
        /// RunSequence would not reach its own removal.
        /// </summary>
        void OnDisable() {
            CutsceneSequence.RemoveActiveCutscene(gameObject);
        }

        public void StartSequence() {
            // Coroutines cannot start on an inactive object, so a disabled sequence ignores the
            // trigger.
            if (isActiveAndEnabled) {
                CutsceneSequence.AddActiveCutscene(gameObject);
                StartCoroutine(RunSequence());
            }
        }

        // If you wish to run this sequence from code and be asked when the sequence is done, use
        // this version of the function.
        public void StartSequence(Action<int> onStepFinishedCallback, Action onSequenceFinishCallback) {
            _onStepFinishedCallback = onStepFinishedCallback;
            _onSequenceFinishCallback = onSequenceFinishCallback;

            StartSequence();
        }

        /// <summary>
        /// A step with a null helper or director is logged and skipped; the remaining steps still
        /// run and the sequence still completes.
        /// </summary>
        IEnumerator RunSequence() {
            _currStepID = 0;
            while (_currStepID < _steps.Count) {
                Step step = _steps[_currStepID];
                if (step.TimelineHelper == null) {
                    DebugPlayful.LogErrorFormat("TimelineSequencer:RunSequence - Step {0}'s TimelineHelper is null", _currStepID);
                } else if (step.Requirements == null || GameProgressRequirement.AreAllPrerequisitesComplete(step.Requirements)) {
                    //try to find timeline
                    UnityEngine.Playables.PlayableDirector timeLinePlayableDirector = step.TimelineHelper.FindPlayableDirector();
                    if (timeLinePlayableDirector == null) {
                        DebugPlayful.LogErrorFormat("TimelineSequencer:RunSequence - Step {0}'s TimelineHelper is missing its PlayableDirector", _currStepID);
                    } else {
                        // The reason we do this is because Timeline, when set to manual control, will call Bind() on a PlayableDirector even if the GameObject is disabled.
                        // This means that things like Tweeners will still have all their work done in OnEnable() without the GameObject ever being enabled.
                        // I thought this should also work on the GameObject level, but I've found that the Timeline itself retains its disabled state regardless of setting it to enabled later.
                        // Thus, it is necessary to also ensure that the Timeline GameObject is enabled, as well as the PlayableDirector as it normally will never be processed.
                        if (step.EnsureAllComponentsEnabledBeforePlay) {
                            step.TimelineHelper.gameObject.SetActive(true);
                            timeLinePlayableDirector.gameObject.SetActive(true);
                            timeLinePlayableDirector.enabled = true;
                        }
                        
                        step.TimelineHelper.ManualStartSequence();
                        // Waits until the director reaches its duration; the helper is driven
                        // manually, so time advances only through ManualUpdateSequence or the
                        // helper itself.
                        while ((float)timeLinePlayableDirector.time < (float)timeLinePlayableDirector.duration) {
                            yield return null;
                        }
                        if (_onStepFinishedCallback != null) {
                            _onStepFinishedCallback(_currStepID);
                        }
                    }
                }
                _currStepID++;
            }
            if (_onSequenceFinishCallback != null) {
                _onSequenceFinishCallback();
            }
            if (!string.IsNullOrEmpty(_sequenceCompleteTrigger)) {
                SharedTrigger.Send(this, _sequenceCompleteTrigger, gameObject, ClockworkTriggerType.Manual);
            }
            CutsceneSequence.RemoveActiveCutscene(gameObject);
        }

        /// <summary>
        /// Advances the director of the current step; callers feed the delta time themselves.
        /// </summary>
        public void ManualUpdateSequence(double deltaTime) {
            if (_currStepID < _steps.Count) {
                if (_steps[_currStepID].TimelineHelper == null) {
                    DebugPlayful.LogErrorFormat("TimelineSequencer:ManualUpdateSequence - Step {0}'s TimelineHelper is null", _currStepID);
                    return;
                }
                _steps[_currStepID].TimelineHelper.ManualUpdateDirector(deltaTime);
            }
        }

        #region DevCode
        /// <summary>
        /// Renames matching blackboard requirements in place, comparing without case; steps or
        /// requirements that are null are skipped.
        /// </summary>
        public void HackReplaceAllBlackboardStrings(string src, string replacement) {
            if (_steps == null) { return; }
            for (int i = _steps.Count - 1; i >= 0; --i) {
                if (_steps[i] == null || _steps[i].Requirements == null) { continue; }
                for (int j = _steps[i].Requirements.Count - 1; j >= 0; --j) {
                    GameProgressRequirement requirement = _steps[i].Requirements[j];
                    if (requirement == null) { continue; }
                    if (requirement.RequirementType == GameProgressRequirement.GameProgressRequirementType.Blackboard) {
                        if (requirement.RequiredBlackboardString.Equals(src, StringComparison.OrdinalIgnoreCase)) {
                            requirement.RequiredBlackboardString = replacement;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
