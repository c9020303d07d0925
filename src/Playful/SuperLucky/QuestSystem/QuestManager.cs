/*
 * Tracks the progress of every quest and updates it when a QuestEvent arrives. Quest records sit
 * in list fields that Unity can serialize, and each serialization callback copies those list
 * references to or from static fields, so the static GetQuestInfo can find quests without an
 * instance. Awake publishes Instance, resets progress and subscribes to scene loading. Start
 * resolves the achievement handler and registers the QuestEvent handler. Each event either sets a
 * quest's progress directly or applies a +/- delta that is counted at most once per source id, and
 * then broadcasts a GameProgressChangedEvent.
 */
using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky._Old.Checkpoint;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using UnityEngine;


namespace Playful.SuperLucky.QuestSystem
{
    public class QuestManager : Element, ISerializationCallbackReceiver
    {

        /// <summary>
        /// The static lists are what GetQuestInfo searches; the public instance lists below exist
        /// only so Unity has fields it can serialize.
        /// </summary>
        private static List<QuestInfo> _questInfoListStatic = new List<QuestInfo>();
        private static List<string> _questNameListStatic = new List<string>();

        [HideInInspector]
        public List<QuestInfo> _questInfoList = new List<QuestInfo>();
        [HideInInspector]
        public List<string> _questNameList = new List<string>();

        /// <summary>
        /// While true, the next OnAllScenesLoaded wipes all quest progress; it is then set to
        /// false, so later scene loads keep progress.
        /// </summary>
        public bool ShouldReloadQuests = true;
        public static QuestManager Instance { get; private set; }

        /// <summary>
        /// Maps an event's UniqueEventId to whether that source is currently counted as added
        /// (true) or removed (false), so the same source is never counted twice in a row.
        /// </summary>
        private Dictionary<string, bool> _questItemsActivated = new Dictionary<string, bool>();

        // Name of the folder to load the assets from
        private const string QuestAssetDirectory = "Assets/SuperLucky/ScriptableObjectInstances/QuestSystem/Quests/";

        private IAchievementHandler _achievementHandler;

        /// <summary>
        /// Unity serialization workaround to populate static variables with the
        /// persisted serialized data from the last run.
        /// </summary>
        public void OnBeforeSerialize()
        {
            // This assigns list references, not copies, so both serialized fields point at the
            // static lists and Unity writes out their current contents.
            _questInfoList = _questInfoListStatic;
            _questNameList = _questNameListStatic;
        }

        /// <summary>
        /// Unity serialization workaround to update static variables with the
        /// serialized data that is only persisted in non-static variables.
        /// </summary>
        public void OnAfterDeserialize()
        {
            // After loading, the static fields point at the freshly deserialized lists, so
            // GetQuestInfo sees the persisted quests.
            _questInfoListStatic = _questInfoList;
            _questNameListStatic = _questNameList;
        }

        void Awake()
        {
            // Set in Awake so that other components' Start and Update code, such as
            // Receptacle.SetCurrentState, can reach the manager through Instance.
            Instance = this;
            ResetQuestStates();
            // Paired with the unsubscribe in OnDestroy, so a destroyed manager is never called
            // back.
            GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
        }

        private void OnDestroy()
        {
            GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
        }

        void Start()
        {
            // Resolved in Start, so it may still be null early on; OnQuestEvent checks for null
            // before unlocking anything.
            _achievementHandler = TypeRegistry.Resolve<IAchievementHandler>();
            Events.RegisterEventHandler<QuestEvent>(OnQuestEvent);
        }

        private void OnAllScenesLoaded()
        {
            Instance = this;
            if (ShouldReloadQuests)
            {
                ClearQuestData();
            }
            ShouldReloadQuests = false;
        }

        private static void ClearQuests()
        {
            if (_questInfoListStatic != null)
            {
                _questInfoListStatic.Clear();
            }

            if (_questNameListStatic != null)
            {
                _questNameListStatic.Clear();
            }
        }

        /// <summary>
        /// Unlike ResetQuestStates, this also empties _questItemsActivated, so sources that were
        /// already counted can count again.
        /// </summary>
        public void ClearQuestData()
        {
            foreach (var questInfo in _questInfoList)
            {
                questInfo.CurrentItemsActivated = 0;
                questInfo.QuestProgress = QuestInfo.QuestProgressInfo.NotStarted;
            }
            _questItemsActivated.Clear();
        }

        private static void AddQuest(QuestInfo questInfo)
        {
            if (_questInfoListStatic != null)
            {
                _questInfoListStatic.Add(questInfo);
            }

            if (_questNameListStatic != null)
            {
                _questNameListStatic.Add(questInfo.QuestID);
            }

        }

        public void ResetQuestStates()
        {
            foreach (var questInfo in _questInfoList)
            {
                questInfo.CurrentItemsActivated = 0;
                questInfo.QuestProgress = QuestInfo.QuestProgressInfo.NotStarted;
            }
        }

        /// <summary>
        /// Counts quests whose QuestItem asset has the same name as item, comparing names rather
        /// than references.
        /// </summary>
        public int QuestItemTagCount(QuestItem item)
        {
            int itemCount = 0;
            foreach (QuestInfo questInfo in _questInfoList)
            {
                if (questInfo.Quest.QuestItem != null)
                {
                    if (questInfo.Quest.QuestItem.name == item.name)
                    {
                        itemCount++;
                    }
                }
            }
            return itemCount;

        }

        /// <summary>
        /// Returns the QuestID of the first quest whose QuestItem name equals the tag, or null when
        /// the tag is empty or nothing matches.
        /// </summary>
        public string GetQuestNameFromItemTag(string itemTag)
        {
            if (string.IsNullOrEmpty(itemTag))
            {
                return null;
            }

            foreach (var questInfo in _questInfoList)
            {
                if (questInfo.Quest != null && questInfo.Quest.QuestItem != null && questInfo.Quest.QuestItem.name == itemTag)
                {
                    return questInfo.QuestID;
                }
            }

            return null;
        }

        /// <summary>
        /// Does a linear, case-sensitive search of the static list. Returns null for an empty name
        /// or when no QuestID matches.
        /// </summary>
        public static QuestInfo GetQuestInfo(string questInfoName)
        {
            if (string.IsNullOrEmpty(questInfoName))
            {
                return null;
            }

            foreach (var quest in _questInfoListStatic)
            {
                if (quest.QuestID == questInfoName)
                {
                    return quest;
                }
            }

            return null;
        }

        void OnQuestEvent(QuestEvent e)
        {
            const bool trueBoolean = true;

            // Events that name an unknown quest are dropped without broadcasting anything.
            var questInfo = GetQuestInfo(e.QuestName);
            if (questInfo == null)
            {
                return;
            }

            if (e.SetQuestProgress)
            {
                questInfo.QuestProgress = e.QuestProgress;

                // An achievement unlocks only when progress is set to Satisfied, a handler was
                // resolved, and the quest names an achievement other than Invalid.
                if (e.QuestProgress == QuestInfo.QuestProgressInfo.Satisfied &&
                    _achievementHandler != null &&
                    questInfo.Quest.AchievementToUnlock != AchievementTable.Achievements.Invalid)
                {
                    var achievementId = AchievementTable.AchievementIdToString(questInfo.Quest.AchievementToUnlock);
                    _achievementHandler.UnlockAchievement(achievementId);
                }
            }
            else
            {
                // Delta path, traced for source "A": the first +1 stores true and adds 1; a
                // repeated +1 is ignored; -1 stores false and subtracts 1; a further -1 is
                // ignored. A first event of 0 stores false and applies 0, so a later +1 still
                // counts.
                var hasHadEvent = _questItemsActivated.ContainsKey(e.UniqueEventId);
                var questActivated = (hasHadEvent && (_questItemsActivated[e.UniqueEventId] == trueBoolean));

                if (!hasHadEvent)
                {
                    _questItemsActivated.Add(e.UniqueEventId, e.QuestProgressDelta > 0);
                    questInfo.UpdateQuestProgress(e.QuestProgressDelta);
                }
                else
                {
                    // Check if an already activated quest is being deactivated
                    if (questActivated && e.QuestProgressDelta < 0)
                    {
                        _questItemsActivated[e.UniqueEventId] = false;
                        questInfo.UpdateQuestProgress(e.QuestProgressDelta);
                    }
                    // Check if an already deactivated quest is being reactivated
                    else if (!questActivated && e.QuestProgressDelta > 0)
                    {
                        _questItemsActivated[e.UniqueEventId] = true;
                        questInfo.UpdateQuestProgress(e.QuestProgressDelta);
                    }
                }
            }

            // Sent after every event whose quest exists, including delta events that were ignored
            // as repeats.
            GlobalEvents.Node.SendEvent(new GameProgressRequirement.GameProgressChangedEvent());
        }
    }
}
