/*
 * Keeps the per-level checkpoint and reset state in one lazily created manager that persists
 * across scene loads. Resettable objects register by ID when they wake. The manager then either
 * keeps each one in its live list or marks it destroyed, using the alive flag captured by
 * StoreTemporaryStatesAndClearInstances or, if there is none, the flag from the last
 * MarkCheckpoint. Components can attach typed data to a registered ID with SetResetInfo and read
 * it back after a reload with TryGetResetInfo. Static properties hold the checkpoint position,
 * scene, camera settings, health and death details, and Clear resets all of it when a level is
 * replaced.
 */
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;

using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.WorldMap;
using Playful.SuperLucky.QuestSystem;
using Playful.SuperLucky._Old.Checkpoint;
using Playful.Unity;
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.Unity.Config;

/// <summary>
/// Static methods that go through Instance create the manager on demand. FilterResettables,
/// TryGetExitPosition, ClearExitPosition, ClearTemporaryStates and Clear check HasInstance first,
/// so they leave the registry alone when no manager exists.
/// </summary>
public class CheckpointManager : MonoBehaviour
{
    private static CheckpointManager _instance;

    /// <summary>
    /// Holds one entry per resettable ID, created on first registration and kept until Clear or
    /// FilterResettables drops it. Each entry holds the alive state from the last checkpoint plus
    /// any attached data, so it outlives the objects themselves.
    /// </summary>
    private Dictionary<string, ResettableInfo> _registeredResetInfo = new Dictionary<string, ResettableInfo>();
    /// <summary>
    /// Holds an alive flag per ID, captured when instances are stored. During registration this
    /// flag takes precedence over the checkpoint state, and ClearTemporaryStates empties it so that
    /// objects fall back to the checkpoint state.
    /// </summary>
    private Dictionary<string, bool> _temporaryStates = new Dictionary<string, bool>();

    /// <summary>
    /// Lists live resettables that are still alive, in registration order. Objects marked destroyed
    /// at registration are never added, and StoreTemporaryStatesInteral empties the list once it
    /// has copied their states.
    /// </summary>
    private List<Resettable> _resettables = new List<Resettable>();

    private Dictionary<string, Vector3> _levelExitPositions = new Dictionary<string, Vector3>();

    /// <summary>
    /// ActiveState is the alive flag taken at the last MarkCheckpoint. The data list holds at most
    /// one object per exact runtime type.
    /// </summary>
    private class ResettableInfo
    {
        private List<object> _resettableData = new List<object>();
        public bool ActiveState = false;

        /// <summary>
        /// Returns the first stored object that is a T, so asking for a base type or interface can
        /// match an entry stored under a derived type. With no match it gives default(T) and false.
        /// </summary>
        public bool TryGetData<T>(out T info)
        {
            for (int i = 0; i < _resettableData.Count; ++i)
            {
                object data = _resettableData[i];
                if (data is T)
                {
                    info = (T)data;
                    return true;
                }
            }

            info = default(T);
            return false;
        }

        /// <summary>
        /// Replaces the entry whose runtime type equals newData's exactly, otherwise appends; null
        /// is ignored. Storing true and then false keeps a single bool entry holding false. The
        /// object itself is stored, so later changes to a reference-type value show up in the
        /// stored data.
        /// </summary>
        public void SetData(object newData)
        {
            if (newData != null)
            {
                for (int i = 0; i < _resettableData.Count; ++i)
                {
                    object data = _resettableData[i];
                    if (data.GetType() == newData.GetType())
                    {
                        _resettableData[i] = newData;
                        return;
                    }
                }

                _resettableData.Add(newData);
            }
        }
    }

    private class DeleteSaveOnStart
    {
        public bool FirstTimeLoad = true;
    }

    /// <summary>
    /// Reading this creates the manager if needed, so code that must not create one should test
    /// HasInstance first.
    /// </summary>
    public static CheckpointManager Instance
    {
        get
        {
            EnsureInstance();
            return _instance;
        }
    }

    public static bool HasInstance
    {
        get { return _instance != null; }
    }

    /// <summary>
    /// Set to the player's health when instances are stored. Clear, ClearTemporaryStates and
    /// MarkCheckpoint reset it, so no earlier health snapshot stays flagged as valid past a
    /// checkpoint.
    /// </summary>
    public static bool HasTemporaryHealthState { get; private set; }

    public static int TemporaryHealthState { get; private set; }
    public static DamageType LastDamageType { get; private set; }
    public static DeathType LastDeathType { get; private set; }

    public static bool HasCheckpoint { get; private set; }
    public static bool IsCheckpointStartOfScene { get; private set; }
    public static Vector3 CheckpointPosition { get; private set; }

    /// <summary>
    /// Creates nothing. It prefers the marked checkpoint, then the player's last spawn position,
    /// and returns false with Vector3.zero when neither exists.
    /// </summary>
    public static bool GetOrCreateCheckpointPosition(out Vector3 position)
    {
        if (HasCheckpoint)
        {
            position = CheckpointPosition;
            return true;
        }
        else if (PlayerController.Instance != null)
        {
            position = PlayerController.Instance.LastSpawnPosition;
            return true;
        }
        
        position = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Only the settings for the camera mode that is active at MarkCheckpoint are refreshed; the
    /// other keeps its earlier value.
    /// </summary>
    public static FlatScreenCameraSettings FlatScreenCameraCheckpointSettings { get; private set; }
    public static VrCameraSettings VrCameraCheckpointSettings { get; private set; }

    public static string CheckpointID { get; private set; }
    public static string CheckpointScene { get; private set; }
    public static string PreviousLevel { get; set; }
    public static string ActiveLevelName { get; private set; }
    public static string ExitOverride { get; set; }

    /// <summary>
    /// This method must only be called if you NEED the CheckpointManager to be created as it creates DoNotDestroyOnLoad elements that will stay around
    /// forever. This should only be for debugging purposes / save-loading and optimised to pretty much do nothing if the element is alreay present.
    /// </summary>
    public static void EnsureInstance()
    {
        if (_instance == null)
        {
            // AddComponent runs the new component's Awake immediately, and that Awake assigns
            // _instance and resets all state before the assignment below repeats it.
            GameObject go = new GameObject("_CheckpointManager");
            GameObject.DontDestroyOnLoad(go);

            _instance = go.AddComponent<CheckpointManager>();
        }
    }

    /// <summary>
    /// The filter returns true for IDs to keep. Keys are gathered first and removed afterwards
    /// because a Dictionary cannot be changed while it is being enumerated.
    /// </summary>
    private void FilterResettablesInternal(Func<string, bool> filter)
    {
        List<string> removeKeys = new List<string>();
        List<string> removeInfoKeys = new List<string>();
        List<int> removeResettableKeys = new List<int>();
        
        foreach (KeyValuePair<string, bool> kvp in _temporaryStates)
        {
            if (!filter(kvp.Key))
                removeKeys.Add(kvp.Key);
        }

        foreach (KeyValuePair<string, ResettableInfo> kvp in _registeredResetInfo)
        {
            if (!filter(kvp.Key))
                removeInfoKeys.Add(kvp.Key);
        }

        for (int i = 0; i < _resettables.Count; ++i)
        {
            var resettable = _resettables[i];
            if (!filter(resettable.ID))
                removeResettableKeys.Add(i);
        }

        for (int i = 0; i < removeKeys.Count; ++i)
        {
            _temporaryStates.Remove(removeKeys[i]);
        }

        for (int i = 0; i < removeInfoKeys.Count; ++i)
        {
            _registeredResetInfo.Remove(removeInfoKeys[i]);
        }

        // Indices were collected in ascending order, so removal runs backwards to keep the
        // remaining indices valid. Removing 1 and 3 from [a,b,c,d,e] this way gives [a,c,e]; going
        // forward would remove b and then e.
        for (int i = removeResettableKeys.Count - 1; i >= 0; --i)
        {
            _resettables.RemoveAt(removeResettableKeys[i]);
        }
    }

    /// <summary>
    /// Does nothing for a null filter or when no manager exists, so it never creates one.
    /// </summary>
    public static void FilterResettables(Func<string, bool> filter)
    {
        if (filter == null || !HasInstance)
            return;

        Instance.FilterResettablesInternal(filter);
    }

    public static string GetCheckpointScene()
    {
        return CheckpointScene != null ? CheckpointScene : GameScenesInterface.PersistentLevelName;
    }

    /// <summary>
    /// Returns null until LoadSaveData has set an active level; otherwise the world map manager
    /// resolved from TypeRegistry looks the level up.
    /// </summary>
    public static LevelInfo GetActiveLevelInfo()
    {
        string levelName = ActiveLevelName;
        if (string.IsNullOrEmpty(levelName))
            return null;

        IWorldMapManager wmm = TypeRegistry.Resolve<IWorldMapManager>();
        return wmm.GetLevelInfo(levelName);
    }

    public static LevelInfo GetActiveHubLevelInfo()
    {
        IWorldMapManager wmm = TypeRegistry.Resolve<IWorldMapManager>();
        return wmm != null ? wmm.GetCurrentRegionHubLevelInfo() : null;
    }

    private bool TryGetExitPositionInternal(out Vector3 exitPosition)
    {
        return _levelExitPositions.TryGetValue(GameScenesInterface.PersistentLevelName, out exitPosition);
    }

    /// <summary>
    /// An ExitOverride that names a tagged transform which can be found wins over the stored exit
    /// for the current level. An override that finds nothing falls through to the stored exit. With
    /// no manager the result is false and a zero vector.
    /// </summary>
    public static bool TryGetExitPosition(out Vector3 exitPosition)
    {
        if (HasInstance)
        {
            if (!string.IsNullOrEmpty(ExitOverride))
            {
                Transform tm = UniqueTag.GetTransform(ExitOverride);
                if (tm != null)
                {
                    exitPosition = tm.position;
                    return true;
                }
            }

            return _instance.TryGetExitPositionInternal(out exitPosition);
        }

        exitPosition = new Vector3();
        return false;
    }

    private void SetExitPositionInternal(Vector3 exitPosition)
    {
        _levelExitPositions[GameScenesInterface.PersistentLevelName] = exitPosition;
    }

    /// <summary>
    /// Stores the exit against the current persistent level, creating the manager if needed.
    /// </summary>
    public static void SetExitPosition(Vector3 exitPosition)
    {
        Instance.SetExitPositionInternal(exitPosition);
    }

    private void Awake()
    {
        HelperFunctions.EnsureComponent<DestroyOutsideOfPlayMode>(gameObject);

        // Clear only reaches this component's collections when HasInstance is true, so _instance
        // must be set before Clear runs.
        _instance = this;

        Clear();

        LoadSaveData(GameScenesInterface.PersistentLevelName);
    }

    /// <summary>
    /// A null or empty replacement means the current persistent level. All four collections are
    /// emptied before LoadSaveData makes that level active.
    /// </summary>
    private void ClearInternal(string replacementLevel)
    {
        if (string.IsNullOrEmpty(replacementLevel))
            replacementLevel = GameScenesInterface.PersistentLevelName;

        _registeredResetInfo.Clear();
        _temporaryStates.Clear();
        _resettables.Clear();
        _levelExitPositions.Clear();

        LoadSaveData(replacementLevel);
    }

    /// <summary>
    /// Acts only when the clearSavedProgress config flag is set. LoadSaveData runs this check on
    /// every level load, so the FirstTimeLoad flag limits deletion to one time, as long as
    /// StaticData returns the same object.
    /// </summary>
    public static void PerformStartupDeleteSavedProgressCheck()
    {
        if (ConfigUtility.IsBoolSet("clearSavedProgress"))
        {
            DeleteSaveOnStart dos = StaticData.Get<DeleteSaveOnStart>();
            if (dos.FirstTimeLoad)
            {
                DeleteSaveData();
                dos.FirstTimeLoad = false;
            }
        }
    }

    /// <summary>
    /// Completely clears out all local progress.
    /// Deletes the save file and its data directory on disk.
    /// </summary>
    public static void DeleteSaveData()
    {
        string filename = PersistentSettings.ConvertToSavePath(PersistentSettings.Instance.CurrentSaveProfile);
        if (File.Exists(filename))
        {
            File.Delete(filename);
        }

        // The companion directory is the save path with _Data appended, and it is deleted with all
        // its contents.
        string progressSaveDirectory = filename + "_Data";
        if (Directory.Exists(progressSaveDirectory))
        {
            Directory.Delete(progressSaveDirectory, true);
        }
    }

    /// <summary>
    /// Sets the active level and notifies the record manager that the level has started.
    /// </summary>
    public static void LoadSaveData(string levelName)
    {
        // Runs first so that any requested progress wipe happens before the record manager is told
        // a level has started.
        PerformStartupDeleteSavedProgressCheck();

        ActiveLevelName = levelName;

        if (SuperLuckyRecordManager.Instance != null)
        {
            SuperLuckyRecordManager.Instance.NotifyStartOfLevel(levelName);
        }
    }

    /// <summary>
    /// Brute force clear out all temporary information we've built up w.r.t. a checkpoint.
    /// </summary>
    public static void Clear(string replacementLevel = null)
    {
        if (HasInstance)
        {
            Instance.ClearInternal(replacementLevel);
        }

        // These statics are reset even when no manager exists. CheckpointScene takes the
        // replacement level, which may be null until Register or MarkCheckpoint fills it in.
        HasCheckpoint = false;
        CheckpointScene = replacementLevel;
        PreviousLevel = null;
        HasTemporaryHealthState = false;
        ExitOverride = null;
        IsCheckpointStartOfScene = true;

        ClearTemporaryStates();

        if (QuestManager.Instance != null)
            QuestManager.Instance.ClearQuestData();
    }

    /// <summary>
    /// Clears death information where we should normally always blame it to a damage event rather than other potential
    /// death causes.
    /// </summary>
    public static void ClearDeathInformation()
    {
        LastDamageType = DamageType.Default;
        LastDeathType = DeathType.Damage;
    }

    /// <summary>
    /// Clears the stored temporary resettable states and the temporary health state.
    /// </summary>
    public static void ClearTemporaryStates()
    {
        if (HasInstance)
        {
            Instance._temporaryStates.Clear();
            HasTemporaryHealthState = false;
        }

        // The record manager's checkpoint permanence is cleared everywhere except in the hub.
        if (SuperLuckyRecordManager.Instance != null && !GameConfiguration.IsInHub)
        {
            SuperLuckyRecordManager.Instance.ClearCheckpointPermanence();
        }
    }

    public static void ClearExitPosition(string levelName)
    {
        if (HasInstance)
        {
            Instance._levelExitPositions.Remove(levelName);
        }
    }

    public static void ClearExitPosition()
    {
        ClearExitPosition(GameScenesInterface.PersistentLevelName);
    }

    /// <summary>
    /// Takes a snapshot before the live objects go away. Health and each resettable's alive flag
    /// are copied, then the live list is emptied so the objects can register again on reload and
    /// pick up these flags.
    /// </summary>
    private void StoreTemporaryStatesInteral()
    {
        // Record whether we're taking the player's current health
        if (PlayerController.Instance != null)
        {
            HasTemporaryHealthState = true;
            TemporaryHealthState = PlayerController.Instance.Health.CurrentHealth;
        }

        // Record the resettable states (whether something is still destroyed) onto the storage
        for (int i = 0, count = _resettables.Count; i < count; ++i)
        {
            Resettable resettable = _resettables[i];
            bool newState = !resettable.Destroyed;
            _temporaryStates[resettable.ID] = newState;
        }

        // All our states are now stored. Just clear the active resettables.
        _resettables.Clear();

       SuperLuckyRecordManager.Instance.UpgradeCheckpointPermanence();
    }

    public static void StoreTemporaryStatesAndClearInstances()
    {
        Instance.StoreTemporaryStatesInteral();
    }

    private ResettableInfo GetResetInfo(string id)
    {
        ResettableInfo info;
        _registeredResetInfo.TryGetValue(id, out info);
        return info;
    }

    /// <summary>
    /// Copies the alive flag of each live resettable into its registry entry, so that after
    /// ClearTemporaryStates a re-registered object returns to its state at this checkpoint. Only
    /// resettables whose SceneID matches the loaded level index are updated and sent a
    /// ResettableCheckpointEvent; the others keep their earlier checkpoint state.
    /// </summary>
    private void MarkCheckpointInternal()
    {
        // Update registered states
        for (int i = 0, count = _resettables.Count; i < count; ++i)
        {
            Resettable resettable = _resettables[i];

            ResettableInfo info = GetResetInfo(resettable.ID);
            if (info == null)
            {
                DebugPlayful.LogError("No resettable info for " + resettable.ID);
                continue;
            }

            // Ensure this is the resettable with the states of interest.
            // Checks what level it is in.
            int sceneId = GameScenesInterface.LoadedLevelIndex;
            if (resettable.SceneID == sceneId)
            {
                info.ActiveState = !resettable.Destroyed;

                if (resettable != null)
                {
                    resettable.Events.SendEvent(new ResettableCheckpointEvent(resettable));
                }
            }
        }

        SuperLuckyRecordManager.Instance.UpgradeCheckpointPermanence();
    }

    public static void SetCheckpointID(string checkpointID)
    {
        CheckpointID = checkpointID;
    }

    /// <summary>
    /// Mark the level checkpoint being reached, and the position a player should start at if restarting at a checkpoint.
    ///     clearExitOverride - Clears the current exit override.
    /// </summary>
    public static void MarkCheckpoint(Vector3 checkpointPosition, bool clearExitOverride = true, bool isFreshStartHack = false, bool isStartOfScene = false)
    {
        CheckpointPosition = checkpointPosition;
        if (clearExitOverride)
        {
            ExitOverride = null;
        }

        // Also stores the current level as the checkpoint scene and drops the health snapshot
        // before the registry is updated. Calling this creates the manager if needed.
        HasCheckpoint = true;
        IsCheckpointStartOfScene = isStartOfScene;
        HasTemporaryHealthState = false;
        CheckpointScene = GameScenesInterface.PersistentLevelName;

        Instance.MarkCheckpointInternal();

        if (!GameConfiguration.InVrCameraMode())
            FlatScreenCameraCheckpointSettings = CameraManager.Instance.GetFlatscreenCameraActiveSettings();
        else
            VrCameraCheckpointSettings = CameraManager.Instance.GetVrCameraActiveSettings();
    }

    /// <summary>
    /// Ignores null and objects already in the live list. For a known ID, the snapshot flag wins
    /// and the checkpoint flag is the fallback; alive objects join the live list and dead ones are
    /// marked destroyed, which makes Resettable.Update remove them. A new ID starts alive. Example:
    /// a registered object is destroyed and then snapshotted, so its flag is false and after reload
    /// it is marked destroyed. After ClearTemporaryStates it comes back if it was alive at the last
    /// checkpoint or no checkpoint has been marked since.
    /// </summary>
    private void RegisterInternal(Resettable resettable)
    {
        if ((resettable != null) && !_resettables.Contains(resettable))
        {
            ResettableInfo info; 
            if (_registeredResetInfo.TryGetValue(resettable.ID, out info))
            {
                // Non-permanent objects are looked up though _temporaryStates, which is wiped by checkpointing.
                bool temporaryState;
                if (!_temporaryStates.TryGetValue(resettable.ID, out temporaryState))
                    temporaryState = info.ActiveState;

                if (temporaryState)
                {
                    _resettables.Add(resettable);
                }
                else
                {
                    resettable.MarkDestroyed();
                }
            }
            else
            {
                info = new ResettableInfo();
                info.ActiveState = true;

                _resettables.Add(resettable);
                _registeredResetInfo[resettable.ID] = info;
                _temporaryStates[resettable.ID] = true;
            }
        }
    }

    /// <summary>
    /// Looks for the Resettable only on comp's own GameObject; a missing one or an unregistered ID
    /// is ignored silently.
    /// </summary>
    private void SetResetInfoInternal(Component comp, object resetInfo)
    {
        if (comp != null)
        {
            Resettable resettable = comp.GetComponent<Resettable>();
            if (resettable != null)
            {
                ResettableInfo info = GetResetInfo(resettable.ID);
                if (info != null)
                {
                    info.SetData(resetInfo);
                }
            }
        }
    }

    /// <summary>
    /// Stores arbitrary data against a resettable id. The data is kept in a list and looked up by exact type
    /// (via GetType), so using lots of types will easily start to become a performance problem.
    /// </summary>
    public static void SetResetInfo(string id, object resetInfo)
    {
        // Empty or unknown IDs are ignored without error, and SetData drops a null resetInfo.
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        ResettableInfo info = Instance.GetResetInfo(id);
        if (info == null)
        {
            return;
        }

        info.SetData(resetInfo);
    }

    public static void SetResetInfo(Component comp, object resetInfo)
    {
        Instance.SetResetInfoInternal(comp, resetInfo);
    }

    public static void SetDeathInformation(DamageType lastDamage, DeathType lastDeathType)
    {
        LastDamageType = lastDamage;
        LastDeathType = lastDeathType;
    }

    /// <summary>
    /// Returns false with default(T) when comp, its Resettable or its registry entry is missing, or
    /// when no stored object is a T.
    /// </summary>
    private bool TryGetResetInfoInternal<T>(Component comp, out T info)
    {
        if (comp != null)
        {
            Resettable resettable = comp.GetComponent<Resettable>();
            if (resettable != null)
            {
                ResettableInfo rinfo = GetResetInfo(resettable.ID);
                if (rinfo != null)
                {
                    return rinfo.TryGetData<T>(out info);
                }
            }
        }

        info = default(T);
        return false;
    }

    public static bool TryGetResetInfo<T>(Component comp, out T info)
    {
        return Instance.TryGetResetInfoInternal<T>(comp, out info);
    }

    public static void Register(Resettable resettable)
    {
        // The first registration after Clear fills a null CheckpointScene with the current level.
        if (CheckpointScene == null)
        {
            CheckpointScene = GameScenesInterface.PersistentLevelName;
        }
        
        Instance.RegisterInternal(resettable);
    }

    /// <summary>
    /// Only the position changes and HasCheckpoint is left as it is, so
    /// GetOrCreateCheckpointPosition ignores this value while no checkpoint is marked.
    /// </summary>
    public static void SetSpawnPosition(Vector3 position)
    {
        CheckpointPosition = position;
    }
}
