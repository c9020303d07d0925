/*
 * When a shared trigger fires, waits a delay, records the shamrock reward, and loads a scene
 * chosen by the transition type. Start registers the trigger listener and gives child
 * trinket-memory components the same item id that CollectReward records.
 */
using System.Collections;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.StatTracking;
using Playful.Unity.Config;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Sequences {
    /// <summary>
    /// This class is added to the shamrock in the level hub scene,
    /// or in the hidden room, and handles transition to the next scene.
    /// </summary>
    public class ShamrockTransitionSequence : MonoBehaviour {
        enum TransitionType {
            CompleteLevel,
            LoadPreviousScene,
            LoadNewScene,
        }
        
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)] private string _doSequenceListener;

        [Header("Shamrock rewards. Do not touch.")]
        [SerializeField] StatEventScriptableObject _completionRewardStat;
        [SerializeField] StatEventScriptableObject _hiddenRewardStat;
        [SerializeField] TransitionType _transitionType;
        [SerializeField, Tooltip("Scene to load if our transition type is LoadNewScene.")] string _sceneToLoad;
        [SerializeField] float _sequenceDelay = 4.0f;
        
        bool _doingSequence = false;

        /// <summary>
        /// Records the item in the level stats and posts a copy of the stat event, leaving the
        /// configured asset unchanged.
        /// </summary>
        void CollectReward(StatEventScriptableObject stat, string itemId) {
            SuperLuckyRecordManager.Instance.LevelStats.CollectItem(itemId);
            TypeRegistry.Resolve<IStatTracker>().ForcePostStatEvent(stat.GetCopyOfStatEvent());
        }

        IEnumerator DoSequenceRoutine() {
            // A delay of zero or less starts the transition immediately; the default is 4 s.
            if (_sequenceDelay > 0f) {
                yield return new WaitForSeconds(_sequenceDelay);
            }
            
            switch(_transitionType) {
                case TransitionType.CompleteLevel:
                    CollectReward(_completionRewardStat, "shamrock1");
                    GameConfiguration.Instance.SendLevelEnd("Load Level Sequence");
                    // When no scene is configured, the last visited hub is used; the value is
                    // stored in _sceneToLoad.
                    if (string.IsNullOrEmpty(_sceneToLoad)) {
                        _sceneToLoad = SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.GetValue();
                    }
                    GameHook.Instance.LoadScene(_sceneToLoad, GameHook.LoadType.HubTransition);
                    break;
                case TransitionType.LoadPreviousScene:
                    CollectReward(_hiddenRewardStat, "shamrock2");
                    GameHook.Instance.LoadScene(CheckpointManager.PreviousLevel, GameHook.LoadType.Progress);
                    break;
                case TransitionType.LoadNewScene:
                    CollectReward(_hiddenRewardStat, "shamrock2");
                    GameHook.Instance.LoadScene(_sceneToLoad, GameHook.LoadType.Progress);
                    break;
            }
        }

        /// <summary>
        /// _doingSequence is never reset, so each component runs the transition at most once,
        /// however often the trigger fires.
        /// </summary>
        void DoSequence()
        {
            if (_doingSequence) {
                return;
            }
            _doingSequence = true;
            StartCoroutine(DoSequenceRoutine());
        }

        void Start() {
            SharedTrigger.Listen(this, () => { DoSequence(); }, _doSequenceListener);
            
            // These ids must match the ones passed to CollectReward: "shamrock1" for CompleteLevel
            // and "shamrock2" for both other types.
            string itemId = _transitionType == TransitionType.CompleteLevel ? "shamrock1" : "shamrock2";
            RememberTrinketCollection[] collections = GetComponentsInChildren<RememberTrinketCollection>();
            for (int i = 0; i < collections.Length; ++i) {
                collections[i].SetItemId(itemId);
            }
        }

        void OnDrawGizmos() {
            VisualLinkManager.DrawInputTrigger(_doSequenceListener, this);
        }
    }
}
