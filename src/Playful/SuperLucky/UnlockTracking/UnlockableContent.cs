/*
 * Decides whether content is available to the player and keeps track of which unlocks have been
 * seen. Unlockable assets hold progress requirements. UnlockableAttachment switches between
 * locked, ready and opened visuals for one such asset and plays inspect animations in response to
 * InspectUnlockEvent. UnlockableContentManager is a lazily created singleton that combines chapter
 * flags from the record manager, shamrock collection, DLC entitlement and blackboard secrets into
 * an UnlockResult; it checks them in a fixed order, so the first failing gate decides the reason.
 * It also stores a set of seen element ids, which it writes to and reads from an object table,
 * marking its record dirty when the set grows.
 */
using Playful.SuperLucky.DownloadableContent;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Records;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using System;
using System.Collections.Generic;
using UnityEngine;
using Playful.SuperLucky.WorldMap;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Player;

namespace Playful.SuperLucky.UnlockTracking
{
    /// <summary>
    /// Asset holding the requirements for one item; completion is delegated to
    /// GameProgressRequirement.AreAllPrerequisitesComplete over the whole list.
    /// </summary>
    [CreateAssetMenu]
    public class Unlockable : ScriptableObject
    {
        [Tooltip("List of requirements needed to unlock this item")]
        public List<GameProgressRequirement> UnlockRequirements;

        [Tooltip("String to show immediately when this item is unlocked (with unlock effects). Played on the character in the current world when the item is unlocked")]
        public string UnlockString;

        public bool AreUnlockRequirementsComplete()
        {
            return GameProgressRequirement.AreAllPrerequisitesComplete(UnlockRequirements);
        }
    }

    public class UnlockableAttachment : Element
    {
        /// <summary>
        /// Animator trigger names; if either is null or empty, inspect events are ignored.
        /// </summary>
        public string InspectSequenceStartTrigger = "InspectUnlockStart";

        public string InspectSequenceEndTrigger = "InspectUnlockEnd";

        public Unlockable Unlockable;
        public GameObject UnlockedVisuals;
        public GameObject LockedVisuals;
        public GameObject ReadyToUnlockVisuals;
        public Animator CinematicSequenceAnimator;

        [HideInInspector]
        public Vector3 InitialPosition;

        [HideInInspector]
        public Quaternion InitialRotation;

        /// <summary>
        /// Only OpenUnlock sets this, so the visuals start as ready rather than opened unless
        /// OpenUnlock ran before Start.
        /// </summary>
        private bool _wasOpened = false;

        /// <summary>
        /// A missing Unlockable counts as locked. An unlocked item shows the ready visuals until it
        /// is opened. The starting transform is captured here.
        /// </summary>
        void Start()
        {
            bool isUnlocked = Unlockable != null && UnlockTracker.Instance.IsItemUnlocked(Unlockable);
            LockedVisuals.SetActive(!isUnlocked);
            UnlockedVisuals.SetActive(isUnlocked && _wasOpened);
            ReadyToUnlockVisuals.SetActive(isUnlocked && !_wasOpened);
            InitialPosition = transform.position;
            InitialRotation = transform.rotation;
        }

        /// <summary>
        /// Registered in OnEnable and removed here, so the handler only receives events while the
        /// component is enabled.
        /// </summary>
        void OnDisable()
        {
            Events.RemoveEventHandler<InspectUnlockEvent>(OnInspectUnlock);
        }

        void OnEnable()
        {
            Events.RegisterEventHandler<InspectUnlockEvent>(OnInspectUnlock);
        }

        /// <summary>
        /// Needs an animator and both trigger names; ShouldInspect then chooses between the start
        /// and end triggers.
        /// </summary>
        void OnInspectUnlock(InspectUnlockEvent e)
        {
            if (CinematicSequenceAnimator == null || string.IsNullOrEmpty(InspectSequenceStartTrigger) || string.IsNullOrEmpty(InspectSequenceEndTrigger))
            {
                return;
            }

            if (e.ShouldInspect)
                CinematicSequenceAnimator.SetTrigger(InspectSequenceStartTrigger);
            else
                CinematicSequenceAnimator.SetTrigger(InspectSequenceEndTrigger);
        }

        /// <summary>
        /// Hides the locked and ready visuals and shows the unlocked one.
        /// </summary>
        public void OpenUnlock()
        {
            LockedVisuals.SetActive(false);
            UnlockedVisuals.SetActive(true);
            ReadyToUnlockVisuals.SetActive(false);
            _wasOpened = true;
        }

        public bool IsOpened()
        {
            return _wasOpened;
        }
    }

    public class UnlockableContentManager : ISerializeToObjectTable
    {
        private const string DlcUnavailableViewStoreTerm = "DLC_Unavailable_Dialog";
        /// <summary>
        /// Created on first access to Instance and never replaced after that.
        /// </summary>
        static UnlockableContentManager _instance;

        /// <summary>
        /// Set by SetRecordElement; AddElementSeenUnlock marks it dirty, so SetRecordElement must
        /// be called first.
        /// </summary>
        private RecordElement _myRecord;

        /// <summary>
        /// Element ids whose unlock has been seen; as a set it ignores duplicates.
        /// </summary>
        private HashSet<string> _unlockSeenEntries = new HashSet<string>();

        private UnlockableContentManager()
        {

        }

        public static UnlockableContentManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UnlockableContentManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The count is serialized first in both directions, which keeps writing and reading in
        /// step: when writing it records the set size, and when reading the stream overwrites it
        /// with the stored size. Reading clears the set first and then adds that many strings, so a
        /// load replaces earlier state instead of merging with it.
        /// </summary>
        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            int count = _unlockSeenEntries.Count;
            stream.Serialize(ref count);

            if (stream.IsWriting)
            {
                foreach (string seenEntry in _unlockSeenEntries)
                {
                    string entry = seenEntry;
                    stream.Serialize(ref entry);
                }
            }
            else
            {
                ClearSaveState();
                for (int i = 0; i < count; ++i)
                {
                    string entry = null;
                    stream.Serialize(ref entry);
                    _unlockSeenEntries.Add(entry);
                }
            }
        }

        /// <summary>
        /// Looks up cached level metadata by id and casts its DlcRequirement to a package id.
        /// Returns None when the world map manager is not registered or no metadata is cached for
        /// the id.
        /// </summary>
        public DownloadableContentStateManager.DlcPackageId GetRequiredDlcForContent(string id)
        {
            LevelMeta data = null;
            var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();

            if (worldMapManager != null)
            {
                 data = worldMapManager.GetCachedMetaData(id);
            }

            if (data != null)
            {
                return (DownloadableContentStateManager.DlcPackageId)data.DlcRequirement;
            }

            return DownloadableContentStateManager.DlcPackageId.None;
        }

        /// <summary>
        /// Indices 0 to 5 each map to one profile unlock stat, and a stat value of 0 means locked.
        /// Any other index, including the -1 used for names with no chapter, counts as unlocked,
        /// and so does a missing record manager.
        /// </summary>
        public bool IsChapterLocked(int index)
        {
            SuperLuckyRecordManager recordManager = SuperLuckyRecordManager.Instance;

            if (recordManager == null)
            {
                return false;
            }

            switch (index)
            {
                case 0:
                    return recordManager.ProfileStats.SkyWorldUnlocked.GetIntValue() == 0;
                case 1:
                    return recordManager.ProfileStats.VeggieVillageUnlocked.GetIntValue() == 0;
                case 2:
                    return recordManager.ProfileStats.HolidayCanyonUnlocked.GetIntValue() == 0;
                case 3:
                    return recordManager.ProfileStats.GillyIslandUnlocked.GetIntValue() == 0;
                case 4:
                    return recordManager.ProfileStats.MostlyGhostlyUnlocked.GetIntValue() == 0;
                case 5:
                    return recordManager.ProfileStats.FoxingtonUnlocked.GetIntValue() == 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps a hub scene name to its chapter index for IsChapterLocked. The indices follow the
        /// stat order there, so Chapter05_Hub_GillyIsland maps to 3 and Chapter04_Hub_MostlyGhostly
        /// maps to 4. Any other name keeps -1, so only the DLC check can lock it.
        /// </summary>
        public UnlockResult GetUnlockStatus(string levelName)
        {
            int chapterReq = -1;
            switch (levelName)
            {
                case "Chapter01_Hub_Skyworld":
                    chapterReq = 0;
                    break;
                case "Chapter02_Hub_VeggieVillage":
                    chapterReq = 1;
                    break;
                case "Chapter03_Hub_HolidayCanyon":
                    chapterReq = 2;
                    break;
                case "Chapter05_Hub_GillyIsland":
                    chapterReq = 3;
                    break;
                case "Chapter04_Hub_MostlyGhostly":
                    chapterReq = 4;
                    break;
                case "Chapter06_Hub_Foxington":
                    chapterReq = 5;
                    break;
            }

            var dlcPackageReq = GetRequiredDlcForContent(levelName);

            return GetUnlockStatus(chapterReq, dlcPackageReq);
        }

        /// <summary>
        /// Gates are checked in this order: chapter or shamrocks, then DLC, then secret. A level
        /// whose chapter is locked and whose DLC is missing therefore reports GameProgressRequired,
        /// not DlcNotAvailable. Only the DLC case carries a reason term. With index -1 and both
        /// optional arguments null, only the package can lock the content.
        /// </summary>
        public UnlockResult GetUnlockStatus(int indexChapterRequired, DownloadableContentStateManager.DlcPackageId packageRequired, string secretRequired = null, string allShamrockRegion = null)
        {
            if (IsChapterLocked(indexChapterRequired) || !AllShamrocksCollected(allShamrockRegion))
            {
                return new UnlockResult(UnlockResultType.GameProgressRequired);
            }

            if (IsDlcLocked(packageRequired))
            {
                return new UnlockResult(UnlockResultType.DlcNotAvailable, DlcUnavailableViewStoreTerm);
            }

            if (IsSecretLocked(secretRequired))
            {
                return new UnlockResult(UnlockResultType.SecretRequired);
            }

            return new UnlockResult(UnlockResultType.Unlocked);
        }

        /// <summary>
        /// DLC-only variant, for content with no progress or secret gate.
        /// </summary>
        public UnlockResult GetUnlockStatus(DownloadableContentStateManager.DlcPackageId packageRequired)
        {
            if (IsDlcLocked(packageRequired))
            {
                return new UnlockResult(UnlockResultType.DlcNotAvailable, DlcUnavailableViewStoreTerm);
            }

            return new UnlockResult(UnlockResultType.Unlocked);
        }

        /// <summary>
        /// The first incomplete requirement in list order decides the result: a Blackboard
        /// requirement gives SecretRequired, and any other type gives GameProgressRequired. An
        /// empty list, or one where every requirement is complete, gives Unlocked.
        /// </summary>
        public UnlockResult GetUnlockStatus(List<GameProgressRequirement> requirements)
        {
            foreach (GameProgressRequirement req in requirements)
            {
                bool isUnlocked = req.IsRequirementComplete();
                if (isUnlocked)
                {
                    continue;
                }

                if (req.RequirementType == GameProgressRequirement.GameProgressRequirementType.Blackboard)
                {
                    return new UnlockResult(UnlockResultType.SecretRequired);
                }

                return new UnlockResult(UnlockResultType.GameProgressRequired);
            }

            return new UnlockResult(UnlockResultType.Unlocked);
        }

        /// <summary>
        /// Null or empty means no secret is needed; otherwise the named global blackboard bool must
        /// be true.
        /// </summary>
        private bool IsSecretLocked(string secretRequired)
        {
            return !string.IsNullOrEmpty(secretRequired) && !SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue(secretRequired);
        }
        
        /// <summary>
        /// No region means there is no shamrock gate. If the world map manager cannot be resolved,
        /// the check fails and the content stays locked.
        /// </summary>
        private bool AllShamrocksCollected(string regionId)
        {
            if (String.IsNullOrEmpty(regionId))
                return true;

            var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            if (worldMapManager == null)
                return false;
            return worldMapManager.AreAllRegionShamrocksCollected(regionId);
        }

        /// <summary>
        /// Stores the record that AddElementSeenUnlock marks dirty; markDirty lets the caller flag
        /// it at once.
        /// </summary>
        public void SetRecordElement(RecordElement unlockManagerRecord, bool markDirty)
        {
            _myRecord = unlockManagerRecord;

            if (markDirty)
            {
                _myRecord.MarkDirty();
            }
        }

        public void ClearSaveState()
        {
            _unlockSeenEntries.Clear();
        }

        /// <summary>
        /// Only a new id marks the record dirty, so repeated calls for the same id cause no extra
        /// save.
        /// </summary>
        public void AddElementSeenUnlock(string elementId)
        {
            if (!_unlockSeenEntries.Contains(elementId))
            {
                _unlockSeenEntries.Add(elementId);
                _myRecord.MarkDirty();
            }
        }

        public bool HasElementSeenUnlock(string elementId)
        {
            return _unlockSeenEntries.Contains(elementId);
        }

        /// <summary>
        /// True only for content that needs a DLC package the user is entitled to; content with no
        /// DLC requirement returns false.
        /// </summary>
        public bool HasUnlockedContentFor(string levelName)
        {
            var dlcNeeded = GetRequiredDlcForContent(levelName);                       
            return dlcNeeded != DownloadableContentStateManager.DlcPackageId.None && !IsDlcLocked(dlcNeeded);
        }

        /// <summary>
        /// Without a DownloadableContentStateManager instance, every required package counts as
        /// locked.
        /// </summary>
        public bool IsDlcLocked(DownloadableContentStateManager.DlcPackageId package)
        {
            if (package == DownloadableContentStateManager.DlcPackageId.None)
            {
                // No DLC required for this content
                return false;
            }
            
            if (DownloadableContentStateManager.Instance == null)
            {
                // Content not loaded, user is not entitled to any DLC
                return true;
            }
            
            return !DownloadableContentStateManager.Instance.IsUserEntitledToDlc(package);
        }

        /// <summary>
        /// Logs and returns when the level needs no DLC or the DLC manager is missing; otherwise
        /// opens the store for the required package.
        /// </summary>
        public void ShowStorePageToUnlock(string levelName)
        {
            var dlcNeeded = GetRequiredDlcForContent(levelName);

            if (dlcNeeded == DownloadableContentStateManager.DlcPackageId.None)
            {
                DebugPlayful.LogError($"Attempted to show DLC store page for {levelName} but required package is set to None.  Ignoring attempt");
                return;
            }

            if (DownloadableContentStateManager.Instance == null)
            {
                DebugPlayful.LogError($"Attempted to show DLC store page for {levelName} but DownloadableContentStateManager is null");
                return;
            }
            
            DownloadableContentStateManager.Instance.ShowDlcInStore((DownloadableContentStateManager.DlcPackageId)dlcNeeded);
        }

        /// <summary>
        /// Uses the same guards as the level overload, applied to the costume's
        /// DlcUnlockedRequirement; a null costume is also logged and ignored.
        /// </summary>
        public void ShowStorePageToUnlock(PlayerCostume costume)
        {
            if (costume == null || costume.DlcUnlockedRequirement == DownloadableContentStateManager.DlcPackageId.None)
            {
                DebugPlayful.LogError($"Unable to resolve costume or invalid DLC requirement, returning");
                return;
            }

            if (DownloadableContentStateManager.Instance == null)
            {
                DebugPlayful.LogError($"Attempted to show DLC store page for {costume.DlcUnlockedRequirement} but DownloadableContentStateManager is null");
                return;
            }

            DownloadableContentStateManager.Instance.ShowDlcInStore((DownloadableContentStateManager.DlcPackageId)costume.DlcUnlockedRequirement);

        }

        /// <summary>
        /// ReasonTerm is null except on DlcNotAvailable results built in this class, which carry
        /// DlcUnavailableViewStoreTerm.
        /// </summary>
        public struct UnlockResult
        {
            public UnlockResultType Result;
            public string ReasonTerm;

            public UnlockResult(UnlockResultType type, string term = null)
            {
                Result = type;
                ReasonTerm = term;
            }
        }

        public enum UnlockResultType
        {
            Unlocked,
            GameProgressRequired,
            DlcNotAvailable,
            SecretRequired
        }
    }
}
