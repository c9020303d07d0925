/*
 * Keeps an ordered stack of Quest assets in a ScriptableObject, with index 0 as the top. AddQuest
 * pushes onto the top. GetTopValidQuest walks from the top and returns the first quest that
 * QuestManager knows, whose prerequisites are all complete, and which is not Completed. The bottom
 * entry is the exception: it is returned even when Completed.
 */
using System.Collections.Generic;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.QuestSystem
{
    [CreateAssetMenu]
    public class QuestStack : ScriptableObject
    {
        public string CurrentQuestName;
        public int CurrentQuestNameIndex;

        /// <summary>
        /// A stack of quest handlers lets us load and overwrite context-specific
        /// quests without changing global data for subsequent quest handlers.
        /// </summary>
        public List<Quest> Quests = new List<Quest>();

        public void AddQuest(Quest quest)
        {
            // Inserting at index 0 makes the most recently added quest the first one
            // GetTopValidQuest considers.
            Quests.Insert(0, quest);
        }

        public bool QuestExists(string questName)
        {
            for (int i = 0; i < Quests.Count; ++i)
            {
                var quest = Quests[i];
                if (quest.name == questName)
                {
                    return true;
                }
            }

            return false;
        }

        public QuestInfo GetTopValidQuest()
        {
            for (int i = 0; i < Quests.Count; ++i)
            {
                var quest = Quests[i];
                if (quest == null)
                {
                    continue;
                }
                // The lookup works only if the asset name equals the QuestInfo's QuestID.
                var questInfo = QuestManager.GetQuestInfo(quest.name);
                if (questInfo == null)
                {
                    DebugPlayful.LogError("Quest not found in Quest Manager: " + quest.name);
                    continue;
                }

                // Example: for [A Completed, B Completed] with prerequisites met, A is skipped
                // because 0 < 1, and B is returned because it is last. If B's prerequisites are
                // unmet, the result is null.
                if ((questInfo.QuestProgress == QuestInfo.QuestProgressInfo.Completed && i < Quests.Count-1) ||
                    !Gameplay.GameProgress.GameProgressRequirement.AreAllPrerequisitesComplete(quest.QuestPrerequisites))
                {
                    continue;
                }
                else
                {
                    return questInfo;
                }
            }
            return null;
        }
    }
}
