/*
 * Sends shared triggers according to how many game-progress requirements are complete once all
 * scenes have loaded. In Awake it subscribes to GameConfiguration.OnAllScenesLoaded and, if
 * flagged, registers as an active cutscene. When the event fires it unregisters the cutscene,
 * counts the completed requirements, and sends ToSendIfAllMet for every trigger whose
 * RequiredCount is met. It then sends one best-match trigger, with an alternative when level
 * completion has already been collected.
 */
namespace Playful.SuperLucky.StateMachine
{
    using Gameplay.GameProgress;
    using Gameplay.Player;
    using Playful.SuperLucky.Global;
    using Playful.SuperLucky.Sequences;
    using Playful.Unity.Events;
    using UnityEngine;

    public class SendTriggerForGameProgressTally : MonoBehaviour
    {
        [System.Serializable]
        private class Trigger
        {
            [Tooltip("Only sends if all of the conditions are met AND this has the highest RequiredCount met.")]
            [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
            public string ToSendIfBestMet;
            [Tooltip("If ToSendIfBestMet would be sent, but we've already played this level, send this instead")]
            [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
            public string ToSendIfBestMetAndBeatLevelBefore;
            [Tooltip("To send if all of the conditions are met.")]
            [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
            public string ToSendIfAllMet;
            /// <summary>
            /// Number of complete requirements needed; 0 always qualifies once the method passes
            /// its early checks.
            /// </summary>
            public int RequiredCount;
        }

        [SerializeField]
        private GameProgressRequirement[] _progressRequirements;
        [SerializeField]
        private Trigger[] _triggers;
        [SerializeField]
        private bool _isACutsceneStarter = true;

        private void OnGameAllScenesLoaded()
        {
            // Unregistering happens first, so it still happens when the method returns early.
            CutsceneSequence.RemoveActiveCutscene(this);

            // Missing or empty arrays send nothing, not even triggers with RequiredCount 0.
            if (this._progressRequirements == null || this._triggers == null || this._triggers.Length == 0 || this._progressRequirements.Length == 0)
            {
                return;
            }

            int completeReqs = 0;
            for (int i = 0; i < this._progressRequirements.Length; ++i)
            {
                GameProgressRequirement req = this._progressRequirements[i];
                // Null entries count as incomplete.
                if (req == null || !req.IsRequirementComplete())
                {
                    continue;
                }

                completeReqs++;
            }

            Trigger bestTrigger = null;
            for (int i = 0; i < this._triggers.Length; ++i)
            {
                Trigger trigger = this._triggers[i];
                if (trigger == null || trigger.RequiredCount > completeReqs)
                {
                    continue;
                }

                // ToSendIfAllMet is sent for every qualifying entry, not just the best.
                SharedTrigger.Send(trigger.ToSendIfAllMet, this.gameObject, ClockworkTriggerType.Manual);

                // Using >= makes the later entry win a tie. Example: 2 complete, with
                // RequiredCount 0, 2, 2, 3: the first three entries send ToSendIfAllMet, and the
                // third is chosen as best.
                if (bestTrigger == null || trigger.RequiredCount >= bestTrigger.RequiredCount)
                {
                    bestTrigger = trigger;
                }
            }

            if (bestTrigger != null)
            {
                if (!string.IsNullOrEmpty(bestTrigger.ToSendIfBestMetAndBeatLevelBefore))
                {
                    // When level completion has already been collected and the alternative is set,
                    // it replaces ToSendIfBestMet and the method stops.
                    if (Gameplay.Trinkets.TrinketRewardManager.HasCollected(Gameplay.Trinkets.CollectionStatusType.LevelCompletion))
                    {
                        SharedTrigger.Send(bestTrigger.ToSendIfBestMetAndBeatLevelBefore, this.gameObject, ClockworkTriggerType.Manual);
                        return;
                    }
                }

                SharedTrigger.Send(bestTrigger.ToSendIfBestMet, this.gameObject, ClockworkTriggerType.Manual);
            }
        }

        private void Awake()
        {
            GameConfiguration.OnAllScenesLoaded += OnGameAllScenesLoaded;
            if (this._isACutsceneStarter)
            {
                Playful.SuperLucky.Sequences.CutsceneSequence.AddActiveCutscene(this);
            }
        }

        private void OnDestroy()
        {
            GameConfiguration.OnAllScenesLoaded -= OnGameAllScenesLoaded;
        }

        /// <summary>
        /// Draws editor link lines for all three outputs of every configured trigger entry.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (this._triggers == null)
            {
                return;
            }

            for (int i = 0; i < this._triggers.Length; ++i)
            {
                Trigger trigger = this._triggers[i];
                if (trigger == null)
                {
                    continue;
                }

                VisualLinkManager.DrawOutputTrigger(trigger.ToSendIfAllMet, this);
                VisualLinkManager.DrawOutputTrigger(trigger.ToSendIfBestMet, this);
                VisualLinkManager.DrawOutputTrigger(trigger.ToSendIfBestMetAndBeatLevelBefore, this);
            }
        }
    }
}
