/*
 * Lazily created singleton that tracks which costumes the player owns and which head and body
 * costume is active. Initialize builds a name lookup and a status map from the costume list on the
 * game configuration, taking ownership from OwnedByDefault and activity from CostumeScrollOrder 0.
 * SerializeToObjectTable then writes those statuses to the save, or on load overwrites them by
 * name. Activation swaps the Active flag between two costumes of one slot and raises
 * OnActiveCostumeChanged. GrantOwnershipForCostume and TryActivateCostume mark the record element
 * given through SetRecordElement dirty.
 */
namespace Playful.SuperLucky.Player
{
    using System;
    using System.Collections.Generic;
    using Achievements;
    using Gameplay.GameProgress;
    using Global;
    using Records;
    using Startup;
    using Unity.Config;
    using UnityEngine;
    using Debug = Unity.Debug;
    using Linq = System.Linq.Enumerable;

    public class PlayerCostumeManager : ISerializeToObjectTable
    {
        public static PlayerCostumeManager.OnActiveCostumeChangedDelegate OnActiveCostumeChanged;
        public static OnCostumeReactionCompleteDelegate OnCostumeReactionComplete;
        public static OnCostumeEquipCompleteDelegate OnCostumeEquipComplete;

        /// <summary>
        /// Value type, so edits must be written back into the map; changing a copy read from it has
        /// no effect.
        /// </summary>
        struct CostumeStatus
        {
            public bool Owned;
            public bool Active;
        }

        public delegate void OnActiveCostumeChangedDelegate(PlayerCostume newCostume);
        public delegate void OnCostumeEquipCompleteDelegate();
        public delegate void OnCostumeReactionCompleteDelegate();

        private static PlayerCostumeManager _instance;

        public List<PlayerCostume> DefaultCostumes = new List<PlayerCostume>();

        /// <summary>
        /// Keyed by asset name and used to match saved entries back to costume assets, so names
        /// must be unique.
        /// </summary>
        private Dictionary<string, PlayerCostume> _costumeLookupTable = new Dictionary<string, PlayerCostume>();
        private Dictionary<PlayerCostume, CostumeStatus> _costumeStatusMap = new Dictionary<PlayerCostume, CostumeStatus>();

        /// <summary>
        /// Created and initialized on first access, which needs GameConfiguration.Instance to be
        /// available at that point.
        /// </summary>
        public static PlayerCostumeManager Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new PlayerCostumeManager();
                    _instance.Initialize();
                }

                return _instance;
            }
        }

        public PlayerCostume ActiveCostumeHead
        {
            get
            {
                return GetActiveCostume<PlayerCostumeHead>();
            }
        }

        public PlayerCostume[] AvailableHeadCostumes
        {
            get
            {
                // Lists every known head costume, owned or not, except those hidden while locked.
                return Linq.ToArray(Linq.Where(_costumeStatusMap.Keys, (x) => x is PlayerCostumeHead && !x.ShouldHideCostume));
            }
        }

        public PlayerCostume ActiveCostumeBody
        {
            get
            {
                return GetActiveCostume<PlayerCostumeBody>();
            }
        }

        public PlayerCostume[] AvailableBodyCostumes
        {
            get
            {
                return Linq.ToArray(Linq.Where(_costumeStatusMap.Keys, (x) => x is PlayerCostumeBody && !x.ShouldHideCostume));
            }
        }

        /// <summary>
        /// Gets some active costume by type or null when none found
        /// </summary>
        private PlayerCostume GetActiveCostume<T>()
            where T : PlayerCostume
        {
            PlayerCostume activeHead = null;

            try
            {
                var possibleActives = Linq.Where(_costumeStatusMap, (kvp) => kvp.Key is T && kvp.Value.Active);

                // With exactly one active costume of type T, that costume is returned. With none,
                // the first owned costume of that type is made active and returned. With two or
                // more, an error is logged and null returned. If no costume of type T is owned,
                // First throws, and the exception is logged and null returned.
                if(Linq.Count(possibleActives) == 1)
                {
                    activeHead = Linq.ElementAt(possibleActives, 0).Key;
                }
                else if(Linq.Count(possibleActives) == 0)
                {
                    PlayerCostume anyOwned = Linq.First(Linq.Where(_costumeStatusMap, (kvp) => kvp.Key is T && kvp.Value.Owned)).Key;

                    // Written back to the map so later reads see this costume as the active one.
                    _costumeStatusMap[anyOwned] = new CostumeStatus() { Owned = true, Active = true };

                    activeHead = anyOwned;
                }
                else
                {
                    Debug.DebugPlayful.LogError("More than 1 active costume");
                }
            }
            catch(Exception e)
            {
                Debug.DebugPlayful.LogException(e);
            }

            return activeHead;
        }

        private void Initialize()
        {
            // Cleared so ClearSaveState can rebuild the list without keeping earlier entries.
            DefaultCostumes.Clear();

            GameConfiguration gameConfig = GameConfiguration.Instance;
            PlayerCostumeReference costumeReference = gameConfig.GetComponentInChildren<PlayerCostumeReference>();

            // When the reference is missing the tables stay empty, so most lookups then report
            // unowned, inactive or null.
            if(costumeReference == null)
            {
                Debug.DebugPlayful.LogError("!!! Unable to find a PlayerCostumeReference component off of Setup prefab. !!!");
                return;
            }

            // Populate based on data on the gameconfig
            for(int i = 0; i < costumeReference.PlayerCostumes.Count; ++i)
            {
                PlayerCostume entry = costumeReference.PlayerCostumes[i];

                // A duplicate name keeps the first entry and leaves the later one out of both
                // tables.
                if(_costumeLookupTable.ContainsKey(entry.name))
                {
                    // This is going to cause a massive pain
                    Debug.DebugPlayful.LogError("Costumes must have unique names, conflict detected for: " + entry.name);
                    continue;
                }

                _costumeLookupTable[entry.name] = entry;

                if(entry.OwnedByDefault)
                {
                    DefaultCostumes.Add(entry);
                }

                // Costumes with scroll order 0 start active even when not owned. If a slot has
                // several, GetActiveCostume reports none for that slot.
                _costumeStatusMap[entry] = new CostumeStatus()
                {
                    Owned = entry.OwnedByDefault,
                    Active = entry.CostumeScrollOrder == 0
                };
            }
        }

        public void GrantOwnershipForCostume(PlayerCostume costume)
        {
            CostumeStatus status;

            // An unknown costume gets the default status (not owned, not active), so this call
            // adds it to the map as owned.
            _costumeStatusMap.TryGetValue(costume, out status);

            if(status.Owned)
            {
                return;
            }

            status.Owned = true;
            _costumeStatusMap[costume] = status;
            // _myRecord is set only by SetRecordElement, which must run before any ownership or
            // activation change.
            _myRecord.MarkDirty();
        }

        public bool DoesPlayerOwnCostume(PlayerCostume costume)
        {
            if(_costumeStatusMap.ContainsKey(costume))
            {
                return _costumeStatusMap[costume].Owned;
            }

            return false;
        }

        public bool IsCostumeActive(PlayerCostume costume)
        {
            if(_costumeStatusMap.ContainsKey(costume))
            {
                return _costumeStatusMap[costume].Active;
            }

            return false;
        }

        /// <summary>
        /// Attempts to set active, can fail if the costume isn't known to the player
        /// </summary>
        public bool TryActivateCostume(PlayerCostume costume)
        {
            // The indexer requires the costume to be in the status map; an unknown costume throws
            // here.
            CostumeStatus status = _costumeStatusMap[costume];

            if(!status.Owned)
            {
                return false;
            }

            // If there is no single current active, activation fails.
            PlayerCostume active = costume is PlayerCostumeHead ? ActiveCostumeHead : ActiveCostumeBody;
            // A costume that is not a head is treated as a body when choosing which slot to swap.
            if(active == null)
            {
                return false;
            }
            CostumeStatus activeStatus = _costumeStatusMap[active];

            activeStatus.Active = false;
            _costumeStatusMap[active] = activeStatus;

            // Activating the costume that is already active still succeeds. The first write clears
            // its flag, then status, read before that write, restores it, and the event still
            // fires.
            status.Active = true;
            _costumeStatusMap[costume] = status;

            if(OnActiveCostumeChanged != null)
            {
                OnActiveCostumeChanged(costume);
            }

            _myRecord.MarkDirty();
            return true;
        }

        public void NotifyCostumeReactionComplete()
        {
            if(OnCostumeReactionComplete != null)
            {
                OnCostumeReactionComplete();
            }
        }

        public void NotifyCostumeEquipComplete()
        {
            if(OnCostumeEquipComplete != null)
            {
                OnCostumeEquipComplete();
            }
        }

        /// <summary>
        /// Reads and writes must mirror each other: a count, then for each entry its name, owned
        /// flag and active flag in that order.
        /// </summary>
        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            // convenient way to disable this for one-off testing of specific features
            if(ConfigUtility.IsBoolSet("disableCostumePersistence"))
            {
                return;
            }

            int status_count = _costumeStatusMap.Count;

            // On write this stores the map size; on read it replaces the value with the saved
            // count.
            stream.Serialize(ref status_count);

            if(stream.IsWriting)
            {
                foreach(var kvp in _costumeStatusMap)
                {
                    string name = kvp.Key.name;
                    bool owned = kvp.Value.Owned;
                    bool active = kvp.Value.Active;

                    stream.Serialize(ref name);
                    stream.Serialize(ref owned);
                    stream.Serialize(ref active);
                }
            }
            else
            {
                for(int i = 0; i < status_count; ++i)
                {
                    string name = string.Empty;
                    bool owned = false;
                    bool active = false;

                    stream.Serialize(ref name);
                    stream.Serialize(ref owned);
                    stream.Serialize(ref active);

                    PlayerCostume costume = null;

                    // Saved entries with unknown names are skipped; costumes missing from the save
                    // keep the status Initialize gave them.
                    if(!_costumeLookupTable.TryGetValue(name, out costume))
                    {
                        Debug.DebugPlayful.LogErrorFormat("Found save data for costume {0} but this costume is not known, skipping.", name);
                        continue;
                    }

                    _costumeStatusMap[costume] = new CostumeStatus() { Owned = owned, Active = active };
                }
            }
        }

        /// <summary>
        /// Marked dirty after ownership or activation changes so the new state gets saved.
        /// </summary>
        Records.RecordElement _myRecord;

        public void SetRecordElement(Records.RecordElement costumeManagerRecord)
        {
            _myRecord = costumeManagerRecord;
        }

        /// <summary>
        /// Clears costume table used for unit testing
        /// </summary>
        public void ClearSaveState()
        {
            // Rebuilds both tables from the game configuration and drops all loaded statuses.
            _costumeLookupTable.Clear();
            _costumeStatusMap.Clear();

            Initialize();
        }

        /// <summary>
        /// Checks to see if the player owns the passed costumes, will also notify the Achievement Handler if not complete
        /// </summary>
        public bool CheckMainCostumeStatus(PlayerCostume[] costumesToCheck)
        {
            // Starts at the array length and counts down once per unowned costume, so null entries
            // count as owned. Example: three entries with one unowned give costumesOwned 2 and a
            // false result.
            int costumesOwned = costumesToCheck.Length;
            bool checkValue = true;
            // loop through costumes to check
            for(int i = 0; i < costumesToCheck.Length; ++i)
            {
                var costume = costumesToCheck[i];
                if(costume != null)
                {
                    CostumeStatus status;
                    _costumeStatusMap.TryGetValue(costume, out status);

                    if(!status.Owned)
                    {
                        checkValue = false;
                        costumesOwned--;
                    }
                }
            }

            // Progress is pushed only when at least one checked costume is unowned, and only if an
            // IAchievementHandler is registered.
            if(!checkValue)
            {
                IAchievementHandler handler = TypeRegistry.Resolve<IAchievementHandler>();

                if(handler != null)
                {
                    int progress = AchievementTable.ProgressFromRatio(costumesOwned, 8);
                    // pass the information to the Achievement Handler
                    handler.UpdateAchievementProgress(AchievementTable.AchievementIdToString(AchievementTable.Achievements.ACH_PRICERIGHT), progress);
                }
            }

            return checkValue;
        }
    }
}
