/*
 * Runs a world-map door that leads to one level. It binds the door to that level's record stats,
 * decides whether the door is open (forced, earned by the region's shamrock count, or read back
 * from the stored unlocked flag) and plays the unlock and exit sequences. TryUnlockLevel, called
 * by the unlock trigger or by other code, runs UpdateUnlockState, which sets _regionInfo,
 * _levelInfo and _levelStats; the other methods read these without null checks, so it has to run
 * first. When the player comes back out, NotifyPlayerSpawnedClose starts DoDoorExitSequence, which
 * reveals newly collected shamrocks and pending coins and then unlocks or reveals the next door
 * given by SetNextDoor. Per-shamrock blackboard bools record which shamrocks have already been
 * shown, so each one is revealed only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Playful.Core;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.Unity.Events;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Timeline;
using Playful.SuperLucky.WorldMap;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.Unity.Debug;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using Playful.Unity.Config;

namespace Playful.SuperLucky.Ui
{
    public class DoorInfo : MonoBehaviour
    {
        /// <summary>
        /// Seconds waited before the shamrock reveals start, again after all reveals before the
        /// cutscene check, and before the coins when no shamrock was revealed.
        /// </summary>
        private const float BloopInitialDelay = 1f;
        /// <summary>
        /// Seconds between two revealed shamrock visuals in BloopShamrocksRoutine.
        /// </summary>
        private const float ShamrockBloopTimeSpacing = 0.5f;
        /// <summary>
        /// Seconds between two coin swooshes spawned in BloopCoinsRoutine.
        /// </summary>
        public const float CoinBloopTimeSpacing = 0.15f;

        private const float DelayBeforeCutsceneAfterBloops = 1f;
        
        /// <summary>
        /// When true, UpdateUnlockState works the unlock out from the region's shamrock count; when
        /// false it only reads the stored LevelUnlocked stat.
        /// </summary>
        [SerializeField] private bool _unlockByShamrockCount = false;
        /// <summary>
        /// Read through NumShamrocksRequired. A value of zero lets an ordinary door (neither boss
        /// nor foxhole) unlock itself in UpdateUnlockState.
        /// </summary>
        [SerializeField] private int _numShamrocksRequired = 1;
        /// <summary>
        /// Set true in Start when the region count differs from the stored count while the stored
        /// count is still below the requirement, and only if the met-requirement bool was not set
        /// instead.
        /// </summary>
        [SerializeField] private string _blackboardStringSetOnCollectedShamrocksChanged = String.Empty;
        /// <summary>
        /// Set true in Start on the visit where the current count first reaches the requirement,
        /// judged against the count stored on disk.
        /// </summary>
        [SerializeField] private string _blackboardStringSetOnMetCollectedShamrocksReq = String.Empty;

        /// <summary>
        /// Its LoadLevelSequence and FoxHole components, if present, get the level's scene name in
        /// UpdateInfo.
        /// </summary>
        [SerializeField] private GameObject _portal = null;
        
        /// <summary>
        /// Start listens for this trigger; firing it runs OnUnlockTrigger, which acts only once.
        /// </summary>
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)] private string _unlockTrigger = null;
        /// <summary>
        /// Result of the latest UpdateUnlockState; false until that method runs.
        /// </summary>
        private bool _isUnlocked = false;
        /// <summary>
        /// Set when a boss or foxhole door has enough shamrocks; it drives whether _unlockTriggerer
        /// is shown.
        /// </summary>
        private bool _canBeUnlocked = false;
        /// <summary>
        /// One-way latch: it stops the trigger from unlocking twice, and lets a boss door write
        /// LevelUnlocked.
        /// </summary>
        private bool _unlockInteractionHappened = false;

        /// <summary>
        /// If this list is non-empty and every requirement in it is complete, the special timeline
        /// replaces the default one on exit.
        /// </summary>
        [SerializeField] private List<GameProgressRequirement> _specialCaseDoorVomitReqs = new List<GameProgressRequirement>();
        [SerializeField] private TimelineHelper _specialCaseDoorVomitTimelineHelper = null;
        [SerializeField, FormerlySerializedAs("_doorVomitTimelineHelper")] private TimelineHelper _defaultDoorVomitTimelineHelper = default;
        /// <summary>
        /// Sent at the end of the exit sequence, and only if the level behind the door was
        /// completed.
        /// </summary>
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] private string _levelCompleteTrigger = null;

        /// <summary>
        /// Activated by UnlockLevel when the player caused the unlock.
        /// </summary>
        [SerializeField] private GameObject _shamrockUnlockSequence = null;
        /// <summary>
        /// Activated by HandleDirectUnlock, which the previous door calls.
        /// </summary>
        [SerializeField] private GameObject _directUnlockSequence = null;
        /// <summary>
        /// Activated once, by the previous door, when this door is a locked boss door.
        /// </summary>
        [SerializeField] private GameObject _lastDoorRevealSequence = null;
        [SerializeField] private TextMeshPro _levelText = null;
        /// <summary>
        /// Taken from LevelInfo; it sets the size of the reveal flag array and how many visuals can
        /// be shown.
        /// </summary>
        private int _numShamrocksInLevel = 0;

        [SerializeField] private Animator _animator = null;
        [SerializeField] private GameObject _lockedContent = null;
        /// <summary>
        /// Active only while the door can be unlocked but is still locked.
        /// </summary>
        [SerializeField] private GameObject _unlockTriggerer = null;
        /// <summary>
        /// For a locked door that has a next door, Start hides this text's parent object.
        /// </summary>
        [SerializeField] private TextMeshPro _progressText = null;
        [SerializeField] private EffectData _unlockEffect = default;

        [SerializeField] private Transform _exitAnchor = null;
        [SerializeField] private EffectData _shamrockBloopInEffect = null;
        [SerializeField] private List<MonoBehaviour> _componentsToTurnOn = new List<MonoBehaviour>();
        [SerializeField] private List<GameObject> _gameObjectsToTurnOn = new List<GameObject>();
        /// <summary>
        /// The visual at index i stands for the collected item "shamrock" followed by i+1.
        /// </summary>
        [SerializeField] private List<GameObject> _shamrockVisuals = new List<GameObject>();
        /// <summary>
        /// Shown on unlock only while the level behind the door is not yet complete.
        /// </summary>
        [SerializeField] private GameObject _glowBeacon = null;
        /// <summary>
        /// Prefab spawned once for every 50 pending coins, rounded up.
        /// </summary>
        [SerializeField] private GameObject _coinSwoosh = null;
        /// <summary>
        /// Set true by SendCompletionTriggers. If it is left empty on a foxhole door,
        /// FixTheHeckingFoxholeProgression may fill it from the next door.
        /// </summary>
        [SerializeField] private string _blackboardVariableOnComplete = null;
        [SerializeField] private string _cutsceneTriggerOnComplete = null;
        /// <summary>
        /// The same object as _recordLevelInfo.LevelStats, both bound in UpdateInfo; null until
        /// UpdateUnlockState has run.
        /// </summary>
        private SuperLuckyLevelStats _levelStats = null;
        private SuperLuckyRecordManager.LevelInfo _recordLevelInfo = null;
        private RegionInfo _regionInfo = null;
        private LevelInfo _levelInfo = null;
        /// <summary>
        /// Refreshed only while the door is still locked.
        /// </summary>
        private int _collectedRegionShamrocks = 0;
        /// <summary>
        /// Makes sure the effects in UnlockLevel happen once per component.
        /// </summary>
        private bool _didUnlock = false;

        /// <summary>
        /// Exit point for the player when spawning into this level (After unlocking a door, clearing all shamrocks, etc.)
        /// </summary>
        public Transform ExitAnchor => _exitAnchor;

        /// <summary>
        /// How many shamrocks need to be collected in the region in order to unlock this door.
        /// NB: _numShamrocksRequired is overridden when Global.GameConfiguration is a Demo model and the DemoBossCloverOverride value is > -1
        /// </summary>
        public int NumShamrocksRequired
        {
            get
            {
                // Example: in a demo build with an override of 3 this returns 3; with an override
                // of -1, or outside a demo, it returns the serialized value.
                return GameConfiguration.Instance.IsDemo && GameConfiguration.Instance.DemoBossCloverOverride > -1 ? GameConfiguration.Instance.DemoBossCloverOverride : _numShamrocksRequired;
            }
        }

        /// <summary>
        /// Public accessor to the ProgressText game object
        /// </summary>
        public TextMeshPro ProgressText => _progressText;

        /// <summary>
        /// CheckForCutscene reads this door's private fields directly to unlock or reveal it.
        /// </summary>
        private DoorInfo _nextDoor = null;
        /// <summary>
        /// Added in Start with EnsureComponent, so it stays null if UpdateUnlockState runs before
        /// Start.
        /// </summary>
        private AutoSignSender _autoSignSender = null;
        /// <summary>
        /// Sets a reference to the next door so we can check if this door has been unlocked or not.
        /// </summary>
        /// <param name="nextDoor">The DoorInfo script belonging to the next door.</param>
        public void SetNextDoor(DoorInfo nextDoor)
        {
            _nextDoor = nextDoor;
            // Needs _nextDoor, so it runs here. It only fills completion settings that were left
            // empty on foxhole doors.
            FixTheHeckingFoxholeProgression();
        }

        private string GetShamrockBloopedKey(int shamrockIndex)
        {
            // Example: shamrock index 0 of scene S in region R gives "shamrock_blooped.R.S_1"; the
            // +1 matches the item names "shamrock1" and up. It needs _regionInfo and _levelInfo to
            // be set.
            return $"shamrock_blooped.{_regionInfo.Region}.{_levelInfo.Scene}_{shamrockIndex + 1}";
        }
        
        private void LockPlayerPosition()
        {
            // Both locks are keyed by this instance, and UnlockPlayerPosition removes them with
            // the same key.
            PlayerController.Instance.AddPositionLock(this);
            PlayerController.Instance.AddInputLock(this);
        }

        private void UnlockPlayerPosition()
        {
            PlayerController.Instance.RemovePositionLock(this);
            PlayerController.Instance.RemoveInputLock(this);
        }
        
        /// <summary>
        /// Called by a FoxholeCutsceneUpdater upon spawning into a door when the player was spawned previously within one
        /// (by walking into the FoxHole upon completing a level)
        /// </summary>
        public void NotifyPlayerSpawnedClose()
        {
            // StartCoroutine runs the sequence up to its first yield before this lock is taken.
            // The sequence itself releases the lock after the reveals.
            StartCoroutine(DoDoorExitSequence());
            LockPlayerPosition();
        }

        private void SendCompletionTriggers()
        {
            if (!String.IsNullOrEmpty(_blackboardVariableOnComplete))
            {
                SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(_blackboardVariableOnComplete, true, this);
            }
        
            if (!String.IsNullOrEmpty(_cutsceneTriggerOnComplete))
            {
                SharedTrigger.Send(_cutsceneTriggerOnComplete, gameObject);
            }
        }

        private void HandleDirectUnlock()
        {
            // Writes through _recordLevelInfo, so this door must already be bound;
            // CheckForCutscene checks that before calling.
            _recordLevelInfo.LevelStats.LevelUnlocked.SetValue(1.0f);
            _isUnlocked = true;

            if (_glowBeacon != null)
            {
                _glowBeacon.SetActive(true);
            }

            // The same pair of record-manager calls that UpdateUnlockState makes for boss doors in
            // the hub.
            SuperLuckyRecordManager.Instance.AddTemporaryActiveContainer(_levelInfo.Scene);
            SuperLuckyRecordManager.Instance.UpgradeToMaximumPermanence();
        
            if (_directUnlockSequence != null)
            {
                _directUnlockSequence.SetActive(true);
            }
        }

        private void CheckForCutscene()
        {
            // Nothing happens unless the level behind this door has been completed.
            if (!_levelStats.WasLevelComplete()) return;
        
            SendCompletionTriggers();

            // Only acts on a next door that has been bound to its level and is still locked.
            if (_nextDoor != null && _nextDoor._recordLevelInfo != null && !_nextDoor._isUnlocked)
            {
                if (_nextDoor._levelInfo.IsBoss)
                {
                    // We should be able to make the assumption that bosses are final levels for now...
                    string blackboardVar = $"{GameScenesInterface.PersistentLevelName}_last_door_sequence";

                    if (!SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue(blackboardVar))
                    {
                        SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(blackboardVar, true, this);
                        if (_nextDoor._lastDoorRevealSequence != null)
                        {
                            _nextDoor._lastDoorRevealSequence.SetActive(true);
                        }
                    }
                }
                else
                {
                    // A next door that is not a boss is unlocked straight away.
                    _nextDoor.HandleDirectUnlock();
                }
            }
        }
        
        private IEnumerator DoDoorExitSequence()
        {
            // Registered for the whole sequence and removed at its very end.
            CutsceneSequence.AddActiveCutscene(this);

            // We want to make sure the Vomit starts playing *before* we start checking for sequences
            // and we don't actually want to wait until it's done before continuing.
            PlayableDirector doorVomitDirector = null;
            TimelineHelper doorVomitTimelineHelper = _defaultDoorVomitTimelineHelper;
            // A null or empty requirement list keeps the default helper.
            if (_specialCaseDoorVomitReqs != null && _specialCaseDoorVomitReqs.Count > 0 &&
                GameProgressRequirement.AreAllPrerequisitesComplete(_specialCaseDoorVomitReqs))
            {
                doorVomitTimelineHelper = _specialCaseDoorVomitTimelineHelper;
            }

            if (doorVomitTimelineHelper != null)
            {
                // The timeline is started only if a director is found; the director is kept so the
                // end of the sequence can wait for it.
                doorVomitDirector = doorVomitTimelineHelper.FindPlayableDirector();
                if (doorVomitDirector != null)
                {
                    doorVomitTimelineHelper.ManualStartSequence();
                }
            }
            
            // This one-frame yield lets the timeline begin, and hands control back to
            // NotifyPlayerSpawnedClose so that it can apply the player lock.
            yield return null;
        
            var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            if (worldMapManager != null)
            {
                worldMapManager.CheckForShamrockRegionAchievementComplete(_regionInfo.Region);
            }

            FoxHole foxhole = GetComponent<FoxHole>();
            if (foxhole != null)
            {
                foxhole.DoExit();
            }
        
            // Example: the level has 3 shamrocks, 1 and 3 are collected, and 1 was shown before,
            // giving {false, false, true}. Each new flag is written right away, so later exits
            // skip it, and it adds one pending swoosh to the shamrock display.
            bool[] bloops = new bool[_numShamrocksInLevel];
            bool anyBlooped = false;
            for (int a = 0; a < _numShamrocksInLevel; ++a)
            {
                if (!_levelStats.HasCollectedItem("shamrock" + (a + 1))) continue;
            
                string blackboardBoolKey = GetShamrockBloopedKey(a);
                bloops[a] = !SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue(blackboardBoolKey);
                if (bloops[a])
                {
                    UiShamrockDisplay.Instance.AddPendingSwoosh();
                    anyBlooped = true;
                    SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(blackboardBoolKey, true, this);
                }
            }

            // For a blacklisted scene a popup is shown for four seconds before any reveal.
            if (GameConfiguration.Instance.IsBlacklistedSceneName(_levelInfo.Scene))
            {
                GameConfiguration.Instance.ShowBlacklistedScenePopup(true);
                yield return new WaitForSeconds(4.0f);
                GameConfiguration.Instance.ShowBlacklistedScenePopup(false);
            }
        
            // Read before the reveals run; only BloopCoinsRoutine's fallback branch sets it back
            // to zero.
            int coinsToBloop = SuperLuckyRecordManager.Instance.ProfileStats.PendingCoins.GetIntValue();

            if (anyBlooped)
            {
                yield return StartCoroutine(BloopShamrocksRoutine(bloops));
            }

            // Timing example with coins only: wait 1 s, spawn the swooshes 0.15 s apart, then wait
            // 1 s more below. With shamrocks only: 1 s, 0.5 s per shamrock, then 1 s.
            if (coinsToBloop > 0)
            {
                if (!anyBlooped)
                {
                    yield return new WaitForSeconds(BloopInitialDelay);
                }
                yield return StartCoroutine(BloopCoinsRoutine(coinsToBloop));
            }

            if (anyBlooped || coinsToBloop > 0)
            {
                yield return new WaitForSeconds(BloopInitialDelay);
            }

            // The player is freed before the wait for the timeline to finish, so movement can
            // resume while it still plays.
            CheckForCutscene();
            UnlockPlayerPosition();
        
            // Wait until we're done playing the door-vomit sequence
            if (doorVomitDirector != null && doorVomitDirector.gameObject.activeInHierarchy)
            {
                // Polls once per frame until the director's time reaches its duration. This is
                // skipped if the director's object is inactive.
                while (doorVomitDirector.time < doorVomitDirector.duration)
                {
                    yield return null;
                }
            }
            
            // Sent only after the timeline has finished.
            if (_levelStats.WasLevelComplete() && !string.IsNullOrEmpty(_levelCompleteTrigger))
            {
                SharedTrigger.Send(_levelCompleteTrigger, this.gameObject);
            }

            CutsceneSequence.RemoveActiveCutscene(this);
        }
        
        private IEnumerator BloopCoinsRoutine(int coins)
        {
            if (_coinSwoosh != null)
            {
                // Example: 120 coins gives CeilToInt(2.4) = 3 swooshes. This branch only spawns
                // prefabs and does not pass the coin amount to them.
                int bloops = Mathf.CeilToInt(coins / 50.0f);
                for (int i = 0; i < bloops; ++i)
                {
                    GameObject.Instantiate(_coinSwoosh, PlayerController.Instance.Position + Vector3.up, Quaternion.identity);
                    yield return new WaitForSeconds(CoinBloopTimeSpacing);
                }
            }
            else
            {
                DebugPlayful.LogError($"Door {name} does not have its coin swoosh hooked up! Going ahead and granting coins.");
                
                // Without the prefab, the coins are granted at once and the pending count is set
                // to zero.
                TrinketRewardManager.CollectPendingCoins(coins, false);
                SuperLuckyRecordManager.Instance.ProfileStats.PendingCoins.SetValue(0);                
            }
        }

        private IEnumerator BloopShamrocksRoutine(bool[] bloops)
        {
            // Both loops stop at the shorter of the flag array and the visual list. Newly revealed
            // shamrocks are hidden first, so they can reappear one at a time.
            for (int a = 0; a < bloops.Length && a < _shamrockVisuals.Count; ++a)
            {
                GameObject visual = _shamrockVisuals[a];
                if (visual == null || !bloops[a]) continue;
                visual.SetActive(false);
            }
            
            yield return new WaitForSeconds(BloopInitialDelay);
            
            for (int i = 0; i < bloops.Length && i < _shamrockVisuals.Count; ++i)
            {
                // Only flagged, non-null visuals cause the 0.5 s wait.
                if (!bloops[i]) continue;

                GameObject currentVisual = _shamrockVisuals[i];
                
                if (currentVisual == null)
                {
                    continue;
                }
                currentVisual.SetActive(true);
                if (_shamrockBloopInEffect != null)
                {
                    _shamrockBloopInEffect.DoEffects(currentVisual.transform.position);
                }
                        
                yield return new WaitForSeconds(ShamrockBloopTimeSpacing);
            }
        }
        
        private void UpdateShamrockVisuals()
        {
            for (int a = 0; a < _shamrockVisuals.Count; ++a)
            {
                GameObject currentVisual = _shamrockVisuals[a];
                if (currentVisual == null) continue;
                // Visuals beyond the level's shamrock count are always hidden; the rest are shown
                // only if their item has been collected.
                if (a >= _numShamrocksInLevel)
                {
                    currentVisual.SetActive(false);
                    continue;
                }
                currentVisual.SetActive(_levelStats.HasCollectedItem("shamrock" + (a + 1)));
            }
        }

        private void FixTheHeckingFoxholeProgression()
        {
            // Acts only when no completion variable was configured and a next door exists; the
            // FoxHole check below also limits it to foxhole doors.
            if (!string.IsNullOrEmpty(_blackboardVariableOnComplete) || _nextDoor == null)
            {
                return;
            }

            FoxHole foxhole = GetComponent<FoxHole>();
            if (foxhole == null)
            {
                return;
            }

            // Both fields are overwritten with the next door's out values, which can be null.
            _nextDoor.GetTheHeckingFoxholeProgressionString(out _blackboardVariableOnComplete, out _cutsceneTriggerOnComplete);
        }

        private void GetTheHeckingFoxholeProgressionString(out string blackboardVariable, out string cutsceneTrigger)
        {
            // Both are null by default, so every early return leaves both outputs null.
            blackboardVariable = null;
            cutsceneTrigger = null;
            
            if (transform.parent == null || transform.parent.parent == null)
            {
                return;
            }
            
            // Not a foxhole? Bye?
            FoxHole foxhole = GetComponent<FoxHole>();
            if (foxhole == null)
            {
                return;
            }
            
            // Takes the first sibling branch under the grandparent, other than this transform,
            // that has a CutsceneSequence on it.
            Transform cutsceneGroup = transform.parent.parent;
            
            CutsceneSequence cutscene = null;

            for (int a = 0; a < cutsceneGroup.childCount; ++a)
            {
                Transform child = cutsceneGroup.GetChild(a);
                if (child == transform)
                {
                    continue;
                }

                cutscene = child.GetComponent<CutsceneSequence>();
                if (cutscene != null)
                {
                    break;
                }
            }

            if (cutscene == null)
            {
                return;
            }

            // Super duplicate...
            Collider collider = cutscene.GetComponent<Collider>();
            // A trigger collider on that cutscene is disabled; a non-trigger collider is left as
            // it is.
            if (collider != null)
            {
                if (collider.isTrigger)
                {
                    collider.enabled = false;
                }
            }
            
            // We're fucking doing it
            cutsceneTrigger = $"Foxhole_{transform.position}_Cutscene_Start_Trigger";
            cutscene.AddStartSequenceListener(cutsceneTrigger);

            // The first blackboard requirement whose string is non-empty and exists becomes the
            // previous door's completion variable; SendCompletionTriggers on that door later sets
            // it true.
            for (int a = 0; a < cutscene.GameProgressRequirementCount; ++a)
            {
                var prereq = cutscene.GetProgressRequirement(a);
                if (prereq.RequirementType != GameProgressRequirement.GameProgressRequirementType.Blackboard ||
                    string.IsNullOrEmpty(prereq.RequiredBlackboardString) ||
                    !prereq.RequiredBlackboardStringExists)
                {
                    continue;
                }

                blackboardVariable = prereq.RequiredBlackboardString;
                break;
            }
        }
        
        /// <summary>
        /// The region shamrock count stored on disk by the last
        /// UpdateLastRecordedCollectedShamrockCount; Start loads it.
        /// </summary>
        private int _lastRecorededCollectedShamrockCount = 0;
        public int LastRecordedCollectedShamrockCount => _lastRecorededCollectedShamrockCount;
        /// <summary>
        /// Built in Start as "{regionId}.Door.{objectName}"; it stays empty if no world-map manager
        /// resolves.
        /// </summary>
        string _lastRecordedCollectedShamrockCountPersistenceKey = string.Empty;
        private void Start()
        {
            _autoSignSender = this.EnsureComponent<AutoSignSender>();

            var regionManager = TypeRegistry.Resolve<IWorldMapManager>();

            if (regionManager != null)
            {
                // Really, unique objectName should imply unique region because it is a child of a region.  
                _lastRecordedCollectedShamrockCountPersistenceKey = string.Format("{0}.Door.{1}", regionManager.GetCurrentRegionId(), this.name);
                
                if (SuperLuckyRecordManager.Instance != null &&
                    SuperLuckyRecordManager.Instance.GlobalBlackboard != null)
                {
                    int collectedShamrockCount = regionManager.GetCurrentRegionCollectedShamrockCount();
                
                    SuperLuckyRecordManager.Instance.ProfileStatManager.DiskStats.TryGetIntStat(_lastRecordedCollectedShamrockCountPersistenceKey, out _lastRecorededCollectedShamrockCount);

                    // Example with 5 required: stored 3 and current 5 sets the met bool; stored 3
                    // and current 4 sets the changed bool; stored 5 sets neither. The met bool
                    // takes precedence.
                    if (!string.IsNullOrEmpty(_blackboardStringSetOnMetCollectedShamrocksReq) && _lastRecorededCollectedShamrockCount < NumShamrocksRequired && collectedShamrockCount >= NumShamrocksRequired)
                    {
                        SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(
                            _blackboardStringSetOnMetCollectedShamrocksReq, true, this);
                    }
                    else if (!string.IsNullOrEmpty(_blackboardStringSetOnCollectedShamrocksChanged) && _lastRecorededCollectedShamrockCount < NumShamrocksRequired && collectedShamrockCount != _lastRecorededCollectedShamrockCount)
                    {
                        SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(
                            _blackboardStringSetOnCollectedShamrocksChanged, true, this);
                    }
                }
            }

            // This is true here only if TryUnlockLevel ran before Start. In that case the door
            // opens without the player-caused sequence.
            if (_isUnlocked)
            {
                if (_lockedContent != null)
                {
                    _lockedContent.SetActive(false);
                }
                UnlockLevel(false);
            }
            else
            {
                if(_nextDoor != null && _progressText != null)
                {
                    // Locked doors that have a next door hide the parent object of their progress
                    // text.
                    _progressText.transform.parent.gameObject.SetActive(false);
                }
                if (_animator != null)
                {
                    _animator.SetTrigger("Idle");
                }
            }

            // Hooks OnUnlockTrigger up to _unlockTrigger.
            SharedTrigger.Listen(this, OnUnlockTrigger, _unlockTrigger);
        }

        // Don't really like this, but i didn't want to add different named triggers and just in case we end up using level_collection on classic trophy cabinet
        public void UpdateLastRecordedCollectedShamrockCount()
        {
            var regionManager = TypeRegistry.Resolve<IWorldMapManager>();
            if (regionManager == null) return;
            
            int collectedShamrockCount = regionManager.GetCurrentRegionCollectedShamrockCount();
            // Replaces the stored stat with the current region count and caches it. Start's
            // comparisons and the progress text use it as their baseline.
            SuperLuckyRecordManager.Instance.ProfileStatManager.DiskStats.UpdateStat(_lastRecordedCollectedShamrockCountPersistenceKey, collectedShamrockCount, RecordStatManager.StatStorage.UpdateType.Replace);
            _lastRecorededCollectedShamrockCount = collectedShamrockCount;   
        }

        private void OnUnlockTrigger()
        {
            // The latch is set before the unlock attempt, so any repeated trigger is ignored.
            if (_unlockInteractionHappened) return;
            _unlockInteractionHappened = true;
            // Reuses the region and level infos from the last UpdateUnlockState, so the door must
            // already have been bound by an earlier TryUnlockLevel call.
            TryUnlockLevel(_regionInfo, _levelInfo, false, true);
        }

        /// <summary>
        /// Used by `DoorUnlocker` for non-triggering unlocks (push, slimebomb etc.)
        /// </summary>
        public void TryUnlockLevel(RegionInfo regionInfo, LevelInfo levelInfo, bool forceUnlock = false, bool causedByPlayer = false)
        {
            // Runs the unlock only when the refreshed state ends up unlocked.
            UpdateUnlockState(regionInfo, levelInfo, forceUnlock);
            if (_isUnlocked)
            {
                UnlockLevel(causedByPlayer);
            }
        }
        
        private void UpdateUnlockState(RegionInfo regionInfo, LevelInfo levelInfo, bool forceUnlock = false)
        {
            _regionInfo = regionInfo;
            _levelInfo = levelInfo;
            // Boss levels send no auto sign text.
            if (_autoSignSender != null && _levelInfo != null && !_levelInfo.IsBoss)
            {
                _autoSignSender.TrySendAutoText(_levelInfo.LocalizationKey);
            }
            // Must run first, because it binds _levelStats and _recordLevelInfo, which the rest of
            // this method uses.
            UpdateInfo(levelInfo);
            
            if (!_isUnlocked)
            {
                var regionManager = TypeRegistry.Resolve<IWorldMapManager>();
                // If the manager can't be resolved, this logs an error and returns early, so the
                // unlock state stays as it was.
                if (regionManager == null)
                {
                    DebugPlayful.LogError("DoorInfo:UpdateUnlockState - TypeRegistry couldn't Resolve IWorldMapManager");
                    return;
                }
                _collectedRegionShamrocks = regionManager.GetRegionCollectedShamrockCount(regionInfo.Region);
            }
            if (forceUnlock)
            {
                _isUnlocked = true;
            }
            else if (_unlockByShamrockCount)
            {
                bool isFoxhole = GetComponent<FoxHole>() != null;
                // Once there are enough shamrocks: a boss door becomes unlockable and stays locked
                // until the player interacts; a foxhole door unlocks right away; any other door
                // unlocks only when the requirement is zero. Otherwise only the stored stat
                // counts.
                if (_collectedRegionShamrocks >= NumShamrocksRequired)
                {
                    if (_levelInfo.IsBoss || isFoxhole)
                    {
                        _canBeUnlocked = true;
                        if (_unlockInteractionHappened || isFoxhole)
                        {
                            _levelStats.LevelUnlocked.SetValue(1.0f);
                        }
                    }
                    else if (NumShamrocksRequired == 0)
                    {
                        _levelStats.LevelUnlocked.SetValue(1.0f);
                    }
                }

                // Read back from the stat, so an unlock saved earlier also counts.
                _isUnlocked = _levelStats.IsLevelUnlocked();
                if (_unlockTriggerer != null)
                {
                    _unlockTriggerer.SetActive(_canBeUnlocked && !_isUnlocked);
                }
                if (_progressText != null)
                {
                    // Example: 5 required with 2 last recorded shows "3"; at 5 or more the text is
                    // empty. It uses the stored count, not _collectedRegionShamrocks.
                    int numShamrocksLeftToUnlock = NumShamrocksRequired - _lastRecorededCollectedShamrockCount;
                    _progressText.text = numShamrocksLeftToUnlock > 0 ? numShamrocksLeftToUnlock.ToString() : string.Empty;
                }
            }
            else
            {
                _isUnlocked = _levelStats.IsLevelUnlocked();
            }

            if (_isUnlocked)
            {
                if (_glowBeacon != null)
                {
                    // The beacon is shown only while the level behind the door is unfinished.
                    _glowBeacon.SetActive(!_recordLevelInfo.LevelStats.WasLevelComplete());
                }
                // The instant-open animation plays only right after a scene load.
                if (_animator != null && GameConfiguration.HasJustLoadedScene)
                {
                    _animator.SetTrigger("LevelGatewayUnlockInstant");
                }
                if (_levelInfo.IsBoss && GameConfiguration.IsInHub)
                {
                    SuperLuckyRecordManager.Instance.AddTemporaryActiveContainer(_levelInfo.Scene);
                    SuperLuckyRecordManager.Instance.UpgradeToMaximumPermanence();
                }
            }
        }

        private void EnableSetComponents()
        {
            foreach (MonoBehaviour m in _componentsToTurnOn)
            {
                if (m != null)
                {
                    m.enabled = true;
                }
            }

            foreach (GameObject o in _gameObjectsToTurnOn)
            {
                if (o != null)
                {
                    o.SetActive(true);
                }
            }
        }
        
        private void UnlockLevel(bool causedByPlayer)
        {
            // If the object is inactive this returns without setting _didUnlock, so a later call
            // can still unlock.
            if (_didUnlock || !gameObject.activeInHierarchy) return;

            _didUnlock = true;
            
            if (_unlockTriggerer != null)
            {
                _unlockTriggerer.SetActive(false);
            }
            
            // LevelUnlocked is written, and permanence upgraded, only the first time.
            if (_levelStats.IsLevelUnlocked() == false)
            {
                _levelStats.LevelUnlocked.SetValue(1.0f);

                SuperLuckyRecordManager.Instance.UpgradeToMaximumPermanence();
            }

            // A player-caused unlock plays the shamrock unlock sequence. Any other unlock hides
            // the locked content and plays the open animation directly.
            if (causedByPlayer)
            {
                if (_shamrockUnlockSequence != null)
                {
                    _shamrockUnlockSequence.SetActive(true);
                }
            }
            else
            {
                if (_lockedContent != null)
                {
                    _lockedContent.SetActive(false);
                }
                if (_animator != null)
                {
                    _animator.SetTrigger("LevelGatewayOpen");
                }
            }
            
            EnableSetComponents();
        }

        private void UpdateInfo(LevelInfo levelInfo)
        {
            if (_portal != null)
            {
                // Points the portal's load sequence and foxhole at this level's scene.
                var loadCutscene = _portal.GetComponent<LoadLevelSequence>();
                var foxHole = _portal.GetComponent<FoxHole>();
                if (loadCutscene != null)
                {
                    loadCutscene.TransitionToLevel = levelInfo.Scene;
                }
                if (foxHole != null)
                {
                    foxHole.TargetLevel = levelInfo.Scene;
                }
            }
            if (_levelText != null)
            {
                _levelText.text = levelInfo.GetLocalizedName();
            }
            // Looks for a ShowPreLevelScreen in this door or its children and gives it the scene.
            var previewUpdater = GetComponentInChildren<ShowPreLevelScreen>();
            if (previewUpdater != null)
            {
                previewUpdater.UpdatePreScreenLevelString(levelInfo.Scene);
            }
            // Gets or creates the level's record; everything that reads stats later depends on
            // this binding.
            _recordLevelInfo = SuperLuckyRecordManager.Instance.GetOrCreateLevelInfo(levelInfo.Scene);
            _levelStats = _recordLevelInfo.LevelStats;

            _numShamrocksInLevel = levelInfo.NumberOfShamrocksInLevel;
            // Needs _numShamrocksInLevel and _levelStats, which are both set just above.
            UpdateShamrockVisuals();
        }
        
        private void OnDrawGizmos()
        {
            // Draws editor links for both triggers this door listens to.
            VisualLinkManager.DrawInputTrigger(_unlockTrigger, this);
            VisualLinkManager.DrawInputTrigger(_levelCompleteTrigger, this);
        }
    }
}
