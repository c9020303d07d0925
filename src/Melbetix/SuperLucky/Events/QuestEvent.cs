using Playful.SuperLucky.QuestSystem;

namespace Playful.SuperLucky.Events
{
    public class QuestEvent
    {
        public string UniqueEventId;
        public string QuestName;

        /// <summary>
        /// If the UniqueEventId is not `null`, this represents the maximum delta that can be applied
        /// for the event. This is so that if the the same UniqueEventId is received multiple times,
        /// the delta that is applied to the quest is of the maximum value and not the total sum.
        /// </summary>
        public int QuestProgressDelta;

        /// <summary>
        /// True only from the overload that replaces progress outright. That overload leaves
        /// UniqueEventId null and the delta at zero.
        /// </summary>
        public bool SetQuestProgress;

        public QuestInfo.QuestProgressInfo QuestProgress;

        public QuestEvent(string uniqueEventId, string questName, int questProgressDelta)
        {
            UniqueEventId = uniqueEventId;
            QuestName = questName;
            QuestProgressDelta = questProgressDelta;
            SetQuestProgress = false;
        }

        /// <summary>
        /// Replaces the quest's progress instead of applying a delta.
        /// </summary>
        public QuestEvent(string questName, QuestInfo.QuestProgressInfo questProgress)
        {
            SetQuestProgress = true;
            QuestName = questName;
            QuestProgress = questProgress;
        }
    }
}
