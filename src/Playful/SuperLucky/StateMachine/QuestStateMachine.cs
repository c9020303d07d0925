/*
 * Turns quest progress into shared triggers. On every global game-progress change, it looks up
 * RequiredQuest by name in QuestManager and sends one trigger for the quest's current state:
 * begin, per-item, satisfied or complete. The change event itself is not inspected, so any
 * progress change re-evaluates this quest, and the trigger for an unchanged state can be sent
 * again.
 */
namespace Playful.SuperLucky.StateMachine
{
    using Playful.SuperLucky.Gameplay.GameProgress;
    using Playful.SuperLucky.QuestSystem;
    using Playful.SuperLucky.Sequences;
    using Playful.Unity.Events;
    using System.Collections.Generic;
    using UnityEngine;

    public class QuestStateMachine : MonoBehaviour
    {
        [SerializeField]
        private Quest RequiredQuest;
        [SerializeField]
        [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
        private string _questBeginTrigger;
        [Tooltip("Called when all items are collected but before the quest is marked as complete.")]
        [SerializeField]
        [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
        private string _questSatisfiedTrigger;
        [SerializeField]
        [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
        private string _questCompleteTrigger;
        [SerializeField]
        private List<string> _itemTriggers = new List<string>();

        private void OnGameProgressChanged(GameProgressRequirement.GameProgressChangedEvent e)
        {
            var progress = QuestManager.GetQuestInfo(this.RequiredQuest.name);
            string triggerToSend = null;

            if (progress.QuestProgress == QuestInfo.QuestProgressInfo.InProgress)
            {
                // With no items activated yet, the begin trigger is sent.
                if (progress.CurrentItemsActivated == 0)
                {
                    triggerToSend = this._questBeginTrigger;
                }
                else if (progress.CurrentItemsActivated <= this._itemTriggers.Count)
                {
                    triggerToSend = this._itemTriggers[progress.CurrentItemsActivated - 1];
                }
            }
            else if (progress.QuestProgress == QuestInfo.QuestProgressInfo.Satisfied)
            {
                triggerToSend = this._questSatisfiedTrigger;
            }
            else if (progress.QuestProgress == QuestInfo.QuestProgressInfo.Completed)
            {
                triggerToSend = this._questCompleteTrigger;
            }

            // States without a configured trigger, and empty trigger names, send nothing.
            if (string.IsNullOrEmpty(triggerToSend))
            {
                return;
            }

            SharedTrigger.Send(this, triggerToSend, this.gameObject, ClockworkTriggerType.Manual);
        }

        private void Start()
        {
            // The handler is unregistered in OnDestroy.
            GlobalEvents.Node.RegisterEventHandler<GameProgressRequirement.GameProgressChangedEvent>(this.OnGameProgressChanged);
        }

        private void OnDestroy()
        {
            // The global events instance may already be gone during teardown, so removal is
            // skipped then.
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RemoveEventHandler<GameProgressRequirement.GameProgressChangedEvent>(this.OnGameProgressChanged);
            }
        }
    }
}
