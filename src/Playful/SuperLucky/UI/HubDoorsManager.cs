/*
 * Links the hub scene's door objects to the levels of one named region, and remembers which door
 * the player last used. Start looks up the region, gives door i the level i, chains each door to
 * the next, forces the first door open, and then registers a disk record. The record saves and
 * restores only the last-door index. TryGetLastDoor uses that index if it is valid. Otherwise it
 * falls back to the door whose level transition matches the previous scene's name. After all
 * scenes finish loading, the stored index is cleared one frame later.
 */
using System;
using System.Collections;
using System.Linq;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using static Playful.SuperLucky.Records.ObjectTable;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{

    public class HubDoorsManager : MonoBehaviour, ISerializeToObjectTable
    {
        /// <summary>
        /// Array order matters: door i is paired with the region's level i, and _lastDoorIndex is
        /// an index into this array.
        /// </summary>
        [SerializeField]
        private GameObject[] Doors;

        [Header("Region this Door Manager should populate doors in scene with")]
        [SerializeField]
        private string _regionName;
        /// <summary>
        /// Looked up lazily from _regionName. It stays null when the name is empty or not found,
        /// and in that case UpdateDoors leaves every door untouched.
        /// </summary>
        private RegionInfo _regionInfo;

        private RecordElement _record;
        private bool _wasInitialized;

        /// <summary>
        /// -1 means no remembered door. This is the only value written to and read from the object
        /// table.
        /// </summary>
        private int _lastDoorIndex = -1;

        /// <summary>
        /// Set in Awake, so when several managers exist the one that awoke last wins.
        /// </summary>
        public static HubDoorsManager Instance { get; private set; }

        private void EnsureRegionInfo()
        {
            if (_regionInfo != null)
            {
                return;
            }

            IWorldMapManager worldMapManager = Unity.Config.TypeRegistry.Resolve<IWorldMapManager>();
            if (String.IsNullOrEmpty(_regionName) == false)
            {
                // On a miss TryGetValue leaves _regionInfo null, so the next call tries the lookup
                // again.
                worldMapManager.GetAllRegionInfos().TryGetValue(_regionName, out _regionInfo);
            }
        }

        public bool TryGetLastDoor(out GameObject door)
        {
            // Registers the record first if Start has not done so yet, so the lookup also works
            // when called early.
            Initialize();

            // The bounds check drops a stale saved index. For example, index 5 with only 4 doors
            // goes on to the scene-name fallback.
            if (_lastDoorIndex >= 0 && (_lastDoorIndex < Doors.Length))
            {
                door = Doors[_lastDoorIndex];
                return true;
            }

            // Fallback: pick the first door whose sequence target contains the previous scene
            // name, ignoring case. For example, previous scene "Level_02" matches a target of
            // "level_02_boss", and array order decides between several matches.
            if ((GameConfiguration.Instance != null) && (!String.IsNullOrEmpty(GameConfiguration.Instance.PreviousSceneName)))
            {
                var previousSceneName = GameConfiguration.Instance.PreviousSceneName.ToLower();

                for (int i = 0; i < Doors.Length; ++i)
                {
                    var candidate = Doors[i];
                    if (candidate == null)
                    {
                        continue;
                    }
                    // The true argument also searches inactive children.
                    var loadLevelSequence = candidate.GetComponentInChildren<LoadLevelSequence>(true);
                    if (loadLevelSequence == null ||
                        String.IsNullOrEmpty(loadLevelSequence.TransitionToLevel))
                    {
                        continue;
                    }

                    if(loadLevelSequence.TransitionToLevel.ToLower().Contains(previousSceneName) == false)
                    {
                        continue;
                    }

                    door = candidate;
                    return true;
                }
            }

            door = null;
            return false;
        }

        public void SetLastDoor(GameObject door)
        {
            // A door that is not in the array gets -1 from IndexOf, the same result as null.
            _lastDoorIndex = (door != null) ? Array.IndexOf(Doors, door) : -1;
            // The record is null until Initialize runs, so an early call only changes the field
            // and saves nothing.
            if (_record != null)
            {
                _record.SerializeToTable();
            }
        }

        void Awake()
        {
            HubDoorsManager.Instance = this;
            // The handler is removed in OnDestroy so the static event does not keep calling a
            // destroyed manager.
            GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
        }

        void OnDestroy()
        {
            GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
        }

        private void OnAllScenesLoaded()
        {
            // Clearing waits one frame, so code that runs later in the same frame can still read
            // the remembered door.
            StartCoroutine(ClearLastDoorNextFrame());
        }

        private IEnumerator ClearLastDoorNextFrame()
        {
            yield return null;
            SetLastDoor(null);
        }

        void UpdateDoors()
        {
            if (_regionInfo != null)
            {
                DoorInfo previousDoor = null;
                for (int doorIter = 0; doorIter < Doors.Length; ++doorIter)
                {
                    // Doors past the region's level count are neither unlocked nor linked into the
                    // chain.
                    if (doorIter < _regionInfo.LevelInfoCount)
                    {
                        LevelInfo levelInfo = _regionInfo.GetLevelInfoAt(doorIter);
                        var door = Doors[doorIter].GetComponent<DoorInfo>();
                        if (previousDoor != null)
                        {
                            // Each door is given the following door as its next one, which forms a
                            // chain in array order.
                            previousDoor.SetNextDoor(door);
                        }
                        door.TryUnlockLevel(_regionInfo, levelInfo, forceUnlock: false, causedByPlayer: false);
                        previousDoor = door;
                    }
                }
            }
        }

        void UnlockAllDoors_Internal()
        {
        }

        private void Initialize()
        {
            if (_wasInitialized)
            {
                return;
            }
            _wasInitialized = true;

            _record = RecordRootComponent.RegisterAttachedElement(this, RecordPermanence.Disk, RecordPermanence.Disk);
        }

        void Start()
        {
            EnsureRegionInfo();
            UpdateDoors();
            if ((Doors == null) || (Doors.Length == 0))
            {
                return;
            }
            // The first door is opened regardless of progress, with forceUnlock true.
            Doors[0].GetComponent<DoorInfo>().TryUnlockLevel(_regionInfo, _regionInfo.GetLevelInfoAt(0), forceUnlock: true, causedByPlayer: false);
            // The record is registered after the doors are set up. When there are no doors, Start
            // returns earlier and registration happens only through TryGetLastDoor.
            Initialize();
        }

        public void SerializeToObjectTable(AccessStream stream)
        {
            UnityEngine.Debug.LogFormat("Serializing {0} {1} {2}", name, stream.IsWriting, _lastDoorIndex);
            // The same call reads or writes depending on the stream's direction.
            stream.Serialize(ref _lastDoorIndex);
        }
    }
}
