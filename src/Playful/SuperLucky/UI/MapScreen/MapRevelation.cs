/*
 * Reveals map content through an ordered series of states, each gated by game progress
 * requirements, and saves how far it got in the profile's disk stats under a key built from its
 * hierarchy path. Awake builds that key and hides every state's enable list. Initialize then reads
 * the saved index and instantly replays the states up to it. After that, callers drive
 * PresentAllLatest or PresentNextLatest, which advance through the next ready states: each one
 * saves the new index, plays its directors one after another, and toggles its objects.
 * HasAnyLatestToPreset tells a caller beforehand whether the next state is ready.
 */
using Playful.Unity.Debug;
using Playful.SuperLucky.Audio;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky.Records;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Ui.MapScreen
{
    public class MapRevelation : MonoBehaviour
    {
        // State lives here to make first pass easy
        [System.Serializable]
        private class State
        {
            /// <summary>
            /// A State is one step of the reveal. All of its requirements must be complete before
            /// its directors play and its two object lists are switched on and off.
            /// </summary>
            [SerializeField]
            private List<GameProgressRequirement> _requirements;

            [SerializeField, FormerlySerializedAs("_itemsToShow")]
            private List<GameObject> _itemsToEnable;

            [SerializeField, FormerlySerializedAs("_itemsToHide")]
            private List<GameObject> _itemsToDisable;

            [SerializeField]
            private List<PlayableDirector> _playableDirectorsToPlay;

            public List<GameProgressRequirement> Requirements { get { return _requirements; } }
            public List<GameObject> ItemsToEnableOnSuccess { get { return _itemsToEnable; } }
            public List<GameObject> ItemsToDisableOnSuccess { get { return _itemsToDisable; } }
            public List<PlayableDirector> PlaybleDirectorsToPlayOnSuccess { get { return _playableDirectorsToPlay; } }

            /// <summary>
            /// Lets PresentNext tell whether a state depends on a shamrock count, so it can trigger
            /// the shamrock display first. Returns false for an empty list.
            /// </summary>
            public bool ContainsRequirementOfType(GameProgressRequirement.GameProgressRequirementType type)
            {
                foreach (GameProgressRequirement req in _requirements)
                {
                    if (req.RequirementType == type)
                        return true;
                }
                return false;
            }
        }


        public enum RequirementType
        {
            NodeUnlocked,
            CloverCount,
            BlackboardKey,
            NodeFullyComplete,


        }

        /// <summary>
        /// Order matters here. A state's index is its id, and that id is what _currStateId and the
        /// saved stat hold.
        /// </summary>
        [SerializeField]
        private List<State> _states;

        private bool _isInitialized = false;
        private Coroutine _initializeCoroutine;
        private int _currStateId = -1;                                  // CurrentStateId quite litterally describes the state being presented
        private string _persistenceKey = string.Empty;                  // "Hierarchy.Path.To.This.MapRevelation" where "Hierarcy" is the root of the hierarchy


        private void Awake()
        {
            _isInitialized = false;

            // The key must exist before Initialize reads the saved stat. It is built from names
            // only, so two objects with the same path would share one key.
            InitializePersistenceKey();

            // Hides every state's enable list and sets the id to -1, so a profile with no saved
            // stat starts with nothing revealed.
            ResetAll();

        }

        public void Initialize()
        {
            _isInitialized = false;

            // Find what key we are up to in the mapping
            if (SuperLuckyRecordManager.Instance.ProfileStatManager.DiskStats.TryGetIntStat(_persistenceKey, out int archivedValue))
            {
                _currStateId = archivedValue;
                PresentRunUpFromNothingToCurrent();
            }

            // Set even when no saved value was found. The present methods and HasAnyLatestToPreset
            // refuse to run until this flag is true.
            _isInitialized = true;
        }

        private void InitializePersistenceKey()
        {
            // Parent names are prepended while walking up to the root. For an object named Reveal
            // under Island under Map, the key becomes Map.Island.Reveal.
            StringBuilder builder = new StringBuilder(transform.name);

            Transform curr = transform.parent;
            while (curr != null)
            {
                builder.Insert(0, $"{curr.name}.");
                curr = curr.parent;
            }

            _persistenceKey = builder.ToString();
        }

        public void ResetAll(bool doSave = false)
        {
            State state = null;
            // Only the enable lists are deactivated here. Disable lists and directors are left as
            // they are.
            for (int i = _states.Count - 1; i >= 0; --i)
            {
                state = _states[i];
                if (state == null)
                {
                    DebugPlayful.LogErrorFormat("MapRevelation::ResetAll - state at id {0} is null", i);
                    continue;
                }

                ShowAllItemsInList(state.ItemsToEnableOnSuccess, false);
            }

            _currStateId = -1;
        }

        private bool AreRequirementsMet(State state, bool isDebugStepThrough = false)
        {
            // True only when GameProgressRequirement reports every requirement in the state's list
            // as complete.
            bool areRequirementsMet = GameProgressRequirement.AreAllPrerequisitesComplete(state.Requirements);
            return areRequirementsMet;
        }

        /// <summary>
        /// Only the next state counts, as PresentAllLatest stops at the first unmet one.
        /// </summary>
        public bool HasAnyLatestToPreset(bool isDebugStepThrough = false)
        {
            if (!gameObject.activeInHierarchy)
                return false;

            if (!_isInitialized)
            {
                DebugPlayful.LogErrorFormat("MapRevelation::HasAnyLatestToPreset - failed because {0} is not initialized", this);
                return false;
            }

            State state = null;
            // Null states are skipped, so the first non-null state after the current one decides
            // the result. Returns false when no state is left.
            for (int i = _currStateId + 1; i < _states.Count; ++i)
            {
                state = _states[i];
                if (state == null)
                {
                    DebugPlayful.LogErrorFormat("MapRevelation::HasAnyLatestToPreset - state at id {0} is null", i);
                    continue;
                }

                return AreRequirementsMet(state, isDebugStepThrough);
            }
            return false;
        }

        private IEnumerator PresentNext(int stateId, bool isDebugStepThrough = false)
        {
            State state = _states[stateId];
            if (state == null)
            {
                DebugPlayful.LogErrorFormat("MapRevelation::PresentNext - state at id {0} is null", stateId);
                yield break;
            }

            bool areRequirementsMet = AreRequirementsMet(state, isDebugStepThrough);
            if (areRequirementsMet)
            {
                // A shamrock-gated state first tells the shamrock display that its swoosh is
                // complete, then waits 0.2 real seconds so the display reacts before the reveal.
                if (state.ContainsRequirementOfType(GameProgressRequirement.GameProgressRequirementType.ShamrockCount))
                {
                    if (UiShamrockDisplay.Instance != null)
                    {
                        UiShamrockDisplay.Instance.NotifySwooshComplete();

                        yield return new WaitForSecondsRealtime(0.2f); // yield until swoosh director has been triggered.  Might be too short on slow machines.. 
                    }
                }
                // The index is saved with Replace before any animation plays. If the presentation
                // is cut short, the next Initialize still replays this state at its end pose.
                _currStateId = stateId;
                SuperLuckyRecordManager.Instance.ProfileStatManager.DiskStats.UpdateStat(_persistenceKey, _currStateId, RecordStatManager.StatStorage.UpdateType.Replace);

                // Directors run one after another, and objects are switched only once they are
                // done. The enable list goes on first and the disable list goes off after it, so
                // an object in both lists ends inactive.
                yield return StartCoroutine(PlayAllPlayableDirectorsInListInSeries(state.PlaybleDirectorsToPlayOnSuccess));
                ShowAllItemsInList(state.ItemsToEnableOnSuccess, true);
                ShowAllItemsInList(state.ItemsToDisableOnSuccess, false);

                // A realtime wait keeps this pause the same whatever Time.timeScale is.
                yield return new WaitForSecondsRealtime(0.5f); // yield until director has completed.  Might be too short on slow machines.. 
            }
            else
            {
                // An unmet state changes nothing: there is no save and no change to the index.
                yield break;
            }
        }

        public IEnumerator PresentAllLatest()
        {
            if (!gameObject.activeInHierarchy)
                yield break;

            if (!_isInitialized)
            {
                DebugPlayful.LogErrorFormat("MapRevelation::PresentAllLatest - failed because '{0}' is not initialized", _persistenceKey);
                yield break;
            }

            State state = null;
            // Each state is tried in order, and the loop stops at the first state whose
            // requirements fail, so the saved index never moves past an unmet state.
            for (int i = _currStateId + 1; i < _states.Count; ++i)
            {
                state = _states[i];
                if (state != null && !AreRequirementsMet(state))
                    yield break;
                // A null state does not stop the loop. PresentNext logs it and returns without
                // moving _currStateId, and the loop goes on to the next index. PresentNext tests
                // the requirements again.
                yield return StartCoroutine(PresentNext(i));
            }
        }

        public IEnumerator PresentNextLatest(bool isDebugStepThrough = false)
        {
            if (!gameObject.activeInHierarchy)
                yield break;

            if (!_isInitialized)
            {
                DebugPlayful.LogErrorFormat("MapRevelation::Present - failed because '{0}' is not initialized", _persistenceKey);
                yield break;
            }

            // Only the single next state is tried, and if its requirements are not met the call
            // ends with nothing changed. For example, with 4 states and a current id of 3, stateId
            // is 4, which is past the end, so the call returns at once.
            int stateId = _currStateId + 1;


            if (stateId >= _states.Count)
            {
                yield break;
            }

            yield return StartCoroutine(PresentNext(stateId, isDebugStepThrough));
        }

        private void PresentRunUpFromNothingToCurrent()
        {
            if (!gameObject.activeInHierarchy)
                return;

            State state = null;
            // Replays saved progress without re-checking requirements. A saved id of 5 with 3
            // states applies states 0 to 2, then logs at index 3 and stops.
            for (int i = 0; i <= _currStateId; ++i)
            {
                if (i >= _states.Count)
                {
                    DebugPlayful.LogErrorFormat("MapRevelation::PresentFromNothingToCurrentState - is trying to present state id {0} which is larger than the number of states {1}", i, _states.Count);
                    break;
                }

                state = _states[i];
                if (state == null)
                {
                    DebugPlayful.LogErrorFormat("MapRevelation::Present - state at id {0} is null", i);
                    continue;
                }

                // Starting each director at its duration shows its final pose at once instead of
                // playing the animation again.
                PlayAllPlayableDirectorsInListInParallel(state.PlaybleDirectorsToPlayOnSuccess, true);
                ShowAllItemsInList(state.ItemsToEnableOnSuccess, true);
                ShowAllItemsInList(state.ItemsToDisableOnSuccess, false);
            }
        }


        void ShowAllItemsInList(List<GameObject> list, bool show)
        {
            foreach (GameObject obj in list)
            {
                // Null entries are skipped without being reported.
                if (obj == null)
                    continue;

                obj.SetActive(show);
            }
        }

        private float PlayAllPlayableDirectorsInListInParallel(List<PlayableDirector> list, bool startAtEnd = false)
        {
            // Returns the longest duration among the non-null directors, or 0 for an empty list.
            float longest = 0;

            foreach (PlayableDirector director in list)
            {
                if (director == null)
                    continue;

                if (startAtEnd)
                    director.initialTime = director.duration;

                // A director that runs on scaled game time goes at a different speed, or does not
                // advance at all, when timeScale is not 1. This only logs a warning and still
                // plays the director.
                if (Time.timeScale != 1 && director.timeUpdateMode != DirectorUpdateMode.UnscaledGameTime)
                {
                    DebugPlayful.LogErrorFormat("MapRevelations::PlayAllPlayableDirectorsInListInParallel - '{0}' has updateMode {1} but Time.timeScale is {2}.  This will not animate as expected", director.name, director.timeUpdateMode, Time.timeScale);
                }
                director.Play();
                if (director.duration > longest)
                    longest = (float)director.duration;
            }

            return longest;
        }

        private void StopAllPlayableDirectorsInListInParallel(List<GameObject> list)
        {
            foreach (GameObject obj in list)
            {
                if (obj == null)
                    continue;

                // Looks up a PlayableDirector on each object and stops it. Objects without one are
                // skipped.
                PlayableDirector director = obj.GetComponent<PlayableDirector>();
                if (director != null)
                    director.Stop();
            }
        }

        private void StopAllPlayableDirectorsInListInParallel(List<PlayableDirector> list)
        {
            foreach (PlayableDirector director in list)
            {
                if (director == null)
                    continue;

                director.Stop();
            }
        }

        private IEnumerator PlayAllPlayableDirectorsInListInSeries(List<PlayableDirector> list)
        {
            foreach (PlayableDirector director in list)
            {
                if (director == null)
                    continue;

                if (Time.timeScale != 1 && director.timeUpdateMode != DirectorUpdateMode.UnscaledGameTime)
                {
                    DebugPlayful.LogErrorFormat("MapRevelations::PlayAllPlayableDirectorsInListInSeries - '{0}' has updateMode {1} but Time.timeScale is {2}.  This will not animate as expected", director.name, director.timeUpdateMode, Time.timeScale);
                }

                director.Play(); // NOTE - This (Play and not RebuildGraph + Evaluate) is to play the moments as they happen, not recall them later )

                // Waits each director's full duration in real time before starting the next one,
                // so the total wait is the sum of the durations: 1.5 and 2 seconds make 3.5.
                yield return new WaitForSecondsRealtime((float)director.duration);
            }
        }
    }
}
