/*
 * Manages saved game data in layered permanence buckets. Each record element's table lives in the
 * bucket for its minimum permanence. Checkpoint, level-end and quit events copy changed tables
 * upward (Checkpoint into Level, Level into Disk), while a lost life or level restart discards the
 * lower buckets. Initialize creates the RecordManager and reads the Disk bucket, and
 * OnReadComplete then builds the profile stats and profile elements. Only containers in the active
 * list are visited by the save, upgrade and clear passes, so the current level, the profile and
 * any temporary containers must be added there first.
 */
using System;
using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.QuestSystem;
using Playful.SuperLucky.Records.Serialization.Binary;
using Playful.SuperLucky.Records.Serialization.Json;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.StatTracking;
using Playful.SuperLucky.Storage;
using Playful.SuperLucky.UnlockTracking;
using Playful.SuperLucky.Player;
using Playful.Unity.Config;
using DebugPlayful = Playful.Unity.Debug.DebugPlayful;
using UnityEngine;
using UnityEngine.SceneManagement;
using PlatformLifecycleManager = Playful.PlatformLifecycle.ILifecycleManager;

namespace Playful.SuperLucky.Records
{
	public class SuperLuckyRecordManager : MonoBehaviour
	{
		/// <summary>
		/// Binds one record to the manager, so stat managers can register elements into that record
		/// without holding the manager themselves; every call goes through RegisterRecordElement.
		/// </summary>
		public class ElementRegister
		{
			private Record _record;
			private SuperLuckyRecordManager _manager;

			public ElementRegister(SuperLuckyRecordManager manager, Record record)
			{
				_manager = manager;
				_record = record;
			}

			public RecordElement RegisterElement(string id, ISerializeToObjectTable serializer, RecordPermanence minPermanence, RecordPermanence maxPermanence)
			{
				return _manager.RegisterRecordElement(_record, id, serializer, minPermanence, maxPermanence);
			} 
		}

		/// <summary>
		/// Cached pair of stat manager and level stats for one level name; GetOrCreateLevelInfo
		/// builds it once and returns the same instance afterwards.
		/// </summary>
		public class LevelInfo
		{
			public LevelInfo(RecordStatManager manager, SuperLuckyLevelStats levelStats)
			{
				LevelRecordStatManager = manager;
				LevelStats = levelStats;
			}

			public RecordStatManager LevelRecordStatManager { get; private set; }
			public SuperLuckyLevelStats LevelStats { get; private set; }
		}

		/// <summary>
		/// Permanence range stored on each element's Meta; the save, upgrade and clear passes skip
		/// any element whose Meta is not an ElementMeta.
		/// </summary>
		class ElementMeta
		{
			public ElementMeta(RecordPermanence minPermanence, RecordPermanence maxPermanence)
			{
				MinPermanence = minPermanence;
				MaxPermanence = maxPermanence;
			}

			public RecordPermanence MinPermanence { get; private set; }
			public RecordPermanence MaxPermanence { get; private set; }

			/// <summary>
			/// Used on re-registration to overwrite the range in place instead of allocating a new
			/// meta.
			/// </summary>
			public void Initialize(RecordPermanence minPermanence, RecordPermanence maxPermanence)
			{
				MinPermanence = minPermanence;
				MaxPermanence = maxPermanence;
			}
		}

		/// <summary>
		/// Only UnlockRegion switches on these values; each maps to one profile unlock flag.
		/// </summary>
		public enum Region
		{
			VeggieVillage,
			HolidayCanyon,
			MostlyGhostly,
			GillyIsland,
			Foxington,
			Skyworld
		}

		/// <summary>
		/// Read and then reset to false by OnReadComplete; while true it keeps the lifetime coin
		/// count across a reload and skips clearing the unlock manager's save state.
		/// </summary>
		public bool SaveFileJustWiped;
		private RecordStatManager _levelStatManager;
		private RecordManager _recordManager;
		private IRecordManagerSerializer _diskSerializer;
		private RecordManagerJsonSerializer _jsonSerializer;
		private bool _initialized;
		/// <summary>
		/// Containers visited by every save, upgrade and clear pass; a container outside this list
		/// is never written to disk.
		/// </summary>
		private List<RecordContainer> _activeContainers = new List<RecordContainer>();
		/// <summary>
		/// Subset of the active containers added for a single save; DeactivateTempContainers
		/// removes them after Save or SaveEndOfLevel.
		/// </summary>
		private List<RecordContainer> _tempContainers = new List<RecordContainer>();

		/// <summary>
		/// Keyed by level name, so each level's stat objects are built once and then reused.
		/// </summary>
		private Dictionary<string, LevelInfo> _levelInfo = new Dictionary<string, LevelInfo>();

		public static SuperLuckyRecordManager Instance { get; private set; }

		/// <summary>
		/// Both flags return false before Awake has set Instance.
		/// </summary>
		public static bool IsLevelLoaded => Instance != null && Instance.ActiveLevelContainer != null;
		public static bool IsProfileLoaded => Instance != null && Instance.ProfileRecordContainer != null;

		public RecordContainer ActiveLevelContainer { get; private set; }
		public RecordContainer ProfileRecordContainer { get; private set; }
		public SuperLuckyLevelStats LevelStats { get; private set; }
		public SuperLuckyProfileStats ProfileStats { get; private set; }

		public RecordStatManager CurrentLevelStatManager => _levelStatManager;

		public RecordStatManager ProfileStatManager { get; private set; }
		public Blackboard GlobalBlackboard { get; private set; }

		/// <summary>
		/// Reports None until both the instance and its RecordManager exist, then forwards the
		/// RecordManager's own state.
		/// </summary>
		public static InitializationState GetState()
		{
			if (Instance == null || Instance._recordManager == null)
			{
				return InitializationState.None;
			}

			return Instance._recordManager.GetState();
		}

		/// <summary>
		/// No-op until SetActiveLevelContainer has assigned a level stat manager.
		/// </summary>
		private void RefreshStats(RecordPermanence permanence)
		{
			if (_levelStatManager != null)
			{
				_levelStatManager.Refresh(permanence);
			}
		}

		void AddActiveContainer(RecordContainer container)
		{
			// Null and duplicate adds are ignored, so the save passes never visit one container
			// twice.
			if (container == null || _activeContainers.Contains(container))
			{
				return;
			}
			_activeContainers.Add(container);
		}

		void RemoveActiveContainer(RecordContainer container)
		{
			if (container == null)
			{
				return;
			}

			_activeContainers.Remove(container);
		}

		/// <summary>
		/// Makes a non-current level's container active just until the next save. For example,
		/// IncrementTimesPlayed can change another level's stats, and those changes are written
		/// only if that container is in the active list.
		/// </summary>
		public void AddTemporaryActiveContainer(string id)
		{
			if (_recordManager == null)
			{
				return;
			}

			RecordContainer container = _recordManager.GetOrCreateRecordContainer(id);
			if (!_tempContainers.Contains(container))
			{
				_tempContainers.Add(container);
			}
			AddActiveContainer(container);
		}

		private void HandleQuitRequest(object sender, EventArgs e)
		{
			// Skips the quit-time save on the title screen, and in the hub while a cutscene or
			// dialogue is showing; otherwise it runs a normal Save.
			bool isTitleScreen = SceneManager.GetActiveScene().name == "TitleScreen";
			bool duringCinematic = CutsceneSequence.HasActiveCutscene || DialogueManager.Instance.DialogueShown;
			bool wouldCorruptCheckpoint = GameConfiguration.IsInHub && duringCinematic;
			if (isTitleScreen || wouldCorruptCheckpoint)
			{
				return;
			}

			DebugPlayful.LogError("Saving on HandleQuitRequest");
			Save();
		}

		/// <summary>
		/// Lazily builds the level's stats on a record named "LevelInfo" inside that level's
		/// container. If the manager was never initialized, it initializes first and then runs
		/// Panic, which builds the profile objects directly.
		/// </summary>
		public LevelInfo GetOrCreateLevelInfo(string levelName)
		{
			if (!_initialized)
			{
				DebugPlayful.LogError("[GetOrCreateLevelInfo] INITIALIZING RECORD MANAGER MID-LEVEL. Record manager should be initialized on LoginScreen.");
				Initialize();
				Panic();
			}

			LevelInfo levelInfo;
			_levelInfo.TryGetValue(levelName, out levelInfo);
			if (levelInfo == null)
			{
				RecordContainer container = _recordManager.GetOrCreateRecordContainer(levelName);
				ElementRegister register = new ElementRegister(this, container.GetOrCreateRecord("LevelInfo"));
				RecordStatManager levelRecordStatManager = new RecordStatManager(register);
				SuperLuckyLevelStats levelStats = new SuperLuckyLevelStats(levelRecordStatManager);

				levelInfo = new LevelInfo(levelRecordStatManager, levelStats);
				_levelInfo[levelName] = levelInfo;
			}

			return levelInfo;
		}

		public SuperLuckyLevelStats GetLevelStats(string levelName)
		{
			return GetOrCreateLevelInfo(levelName).LevelStats;
		}

		/// <summary>
		/// Swapping the level container removes the old level from the active list, so later saves
		/// no longer visit it. Calling again with the current level returns early, without
		/// refreshing stats.
		/// </summary>
		public void SetActiveLevelContainer(string levelName)
		{
			if (!_initialized)
			{
				DebugPlayful.LogError("[SetActiveLevelContainer] INITIALIZING RECORD MANAGER MID-LEVEL. Record manager should be initialized on LoginScreen.");
				Initialize();
				Panic();
			}

			RecordContainer activeLevel = _recordManager.GetOrCreateRecordContainer(levelName);
			if (activeLevel == ActiveLevelContainer)
			{
				return;
			}

			RemoveActiveContainer(ActiveLevelContainer);
			ActiveLevelContainer = _recordManager.GetOrCreateRecordContainer(levelName);
			AddActiveContainer(ActiveLevelContainer);

			LevelInfo levelInfo = GetOrCreateLevelInfo(levelName);

			// Update our level record.
			_levelStatManager = levelInfo.LevelRecordStatManager;
			_levelStatManager.Refresh(RecordPermanence.Level);
			LevelStats = levelInfo.LevelStats;
		}

		/// <summary>
		/// Returns null when no level is active; CreateLevelElementRegister passes that null on to
		/// its caller.
		/// </summary>
		Record GetOrCreateRecord(string recordID)
		{
			if (ActiveLevelContainer == null)
			{
				DebugPlayful.LogError("Attempted to open a record when there is no ActiveLevelBucket!");
				return null;
			}

			Record result = ActiveLevelContainer.GetOrCreateRecord(recordID);

			return result;
		}

		/// <summary>
		/// Fills the element's minimum-permanence table from the nearest more permanent bucket that
		/// already holds a table with its ID, then pushes that data into the serializer. For
		/// example, with min Checkpoint and max Disk it checks the Level bucket first and then
		/// Disk, and copies the first hit. It returns false when min equals max or when no higher
		/// bucket has the table.
		/// </summary>
		bool CopyMaxPermanence(Record record, RecordElement element, RecordPermanence minPermanence, RecordPermanence maxPermanence)
		{ 
			// Don't need to copy anywhere.
			if (minPermanence == maxPermanence)
			{
				return false;
			}

			// The loop walks up from min+1 to max, so these comparisons rely on higher enum values
			// meaning more permanence.
			ObjectTable targetTable = record.GetOrCreateBucket(RecordPermanenceHelper.GetBucketID(minPermanence)).GetOrCreateTable(element.ID);
			for (int i = ((int)minPermanence) + 1; i <= ((int)maxPermanence); i++)
			{
				TableBucket bucket = record.GetBucket(RecordPermanenceHelper.GetBucketID((RecordPermanence)i));
				if (bucket == null)
				{
					continue;
				}

				ObjectTable existingTable = bucket.GetExistingTable(element.ID);
				if (existingTable == null)
				{
					continue;
				}

				targetTable.CopyTable(existingTable);
				element.SerializeFromTable();
				return true;
			}

			return false;
		}

		public ElementRegister CreateLevelElementRegister(string recordID)
		{
			Record record = GetOrCreateRecord(recordID);
			if (record != null)
			{
				return new ElementRegister(this, record);
			}

			return null;
		}

		/// <summary>
		/// Creates or refreshes the element in the bucket for its minimum permanence. Stored data
		/// then flows into the serializer: from a more permanent copy if one exists, otherwise from
		/// the element's own non-empty table.
		/// </summary>
		RecordElement RegisterRecordElement(Record record, string id, ISerializeToObjectTable serializer, RecordPermanence minPermanence, RecordPermanence maxPermanence)
		{
			RecordElement result = record.GetElement(id);

			// If it's already registered, what we're going to do here is update whatever's in there with the latest meta and serializer, and just serialize out whatever's in there. Recall
			// for example that objects have singletons so we might be re-registering the same object to the same register, except now the elements are only getting initialized for the
			// first time just now.
			if (result != null)
			{
				ElementMeta meta = result.Meta as ElementMeta;

				// Even if the existing element is shared with a different serializer, it's fine to clobber the meta because it was constructed first
				// from the same system and should have the same permanence information.
				if (meta == null)
				{
					meta = new ElementMeta(minPermanence, maxPermanence);
					result.Meta = meta;
				}
				else
				{
					meta.Initialize(minPermanence, maxPermanence);
				}
				result.SetSerializer(serializer);

				// If we could copy something, we consider it state.Consumed even if there's nothing to copy (since the "empty" state is valid).
				// Otherwise, try to serialize out what we have.
				if (!CopyMaxPermanence(record, result, minPermanence, maxPermanence) && !result.IsEmpty)
				{
					result.SerializeFromTable();
				}
			}
			else
			{ 
				// New elements are stored in the minimum-permanence bucket, which is the bucket
				// that ProcessElementState later copies from.
				result = record.GetOrCreateElement(id, RecordPermanenceHelper.GetBucketID(minPermanence), serializer, new ElementMeta(minPermanence, maxPermanence));

				if (!CopyMaxPermanence(record, result, minPermanence, maxPermanence) && !result.IsEmpty)
				{
					result.SerializeFromTable();
				}
			}

			return result;
		}

		/// <summary>
		/// The level and checkpoint buckets are cleared across the containers that are active
		/// before the switch, so the previous level's unsaved progress is discarded before the new
		/// one is selected.
		/// </summary>
		public void NotifyStartOfLevel(string levelID)
		{
			ClearLevelPermanence();

			SetActiveLevelContainer(levelID);

			TrinketRewardManager.RefreshAlreadyCollected();
		}

		/// <summary>
		/// Writes pending serializer state into the table, then copies the table from fromBucket to
		/// toBucket and clears the change state, but only when requiredPermanence lies inside the
		/// element's range. When requireChange is set, unchanged elements are left alone.
		/// </summary>
		void ProcessElementState(Record record, RecordElement element, TableBucket fromBucket, TableBucket toBucket, RecordPermanence requiredPermanence, bool requireChange)
		{
			ElementMeta meta = element.Meta as ElementMeta;
			if (meta == null)
			{
				return;
			}

			switch (element.State)
			{
				case RecordElement.ChangeState.None:
				{
					if (requireChange)
					{
						return;
					}
					break;
				}
				case RecordElement.ChangeState.NeedsSerialization:
				{
					bool needsSerialization = element.Serializer != null;
					// A destroyed Unity object compares equal to null through Unity's overloaded
					// operator, so a serializer that has been destroyed is not asked to write.
					if (needsSerialization && element.Serializer is UnityEngine.Object && (element.Serializer as UnityEngine.Object) == null)
					{
						needsSerialization = false;
					}

					if (needsSerialization)
					{
						element.SerializeToTable();
					}
					break;
				}
				case RecordElement.ChangeState.HasSerialized: { break; }
			}

			if (meta.MaxPermanence >= requiredPermanence && meta.MinPermanence <= requiredPermanence)
			{
				ObjectTable table = fromBucket.GetExistingTable(element.ID);
				if (table != null)
				{
					toBucket.GetOrCreateTable(element.ID).CopyTable(table);
				}
				element.ClearChangeState();
			}
		}

		/// <summary>
		/// Runs the checkpoint-to-level pass first, so pending checkpoint changes reach the Level
		/// bucket before Level tables are copied to Disk. The second pass copies every element of a
		/// dirty record whose range includes Disk, whether or not it changed.
		/// </summary>
		public void UpgradeToMaximumPermanence()
		{
			UpgradeCheckpointPermanence();

			// For each container
			for (int i = 0; i < _activeContainers.Count; i++)
			{
				RecordContainer container = _activeContainers[i];

				// For each Record Manager Record
				foreach (KeyValuePair<string, Record> containerRecord in container.EachRecord)
				{
					Record record = containerRecord.Value;

					// No changes, skip
					if (!record.IsDirty)
					{
						continue;
					}

					// We don't want to promote Checkpoint permanence to Disk
					TableBucket levelBucket = record.GetOrCreateBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Level));
					TableBucket diskBucket = record.GetOrCreateBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Disk));

					// For each Record
					foreach (KeyValuePair<string, RecordElement> element in containerRecord.Value.EachElement)
					{
						ProcessElementState(containerRecord.Value, element.Value, levelBucket, diskBucket, RecordPermanence.Disk, false);
					}

					record.ValidateDirty();
				}
			}
		}

		/// <summary>
		/// If no level is active it falls back to the persistent level, so the promotion pass and
		/// the stat tracker callback still run.
		/// </summary>
		public void UpgradeCheckpointPermanence()
		{
			// Our bucket is null, something has gone horribly wrong. 
			if (ActiveLevelContainer == null)
			{
				DebugPlayful.LogError("Tried to save at checkpoint, but there was no ActiveLevelBucket!");

				SetActiveLevelContainer(GameScenesInterface.PersistentLevelName);
			}

			// For each container
			for (int i = 0; i < _activeContainers.Count; i++)
			{
				RecordContainer container = _activeContainers[i];

				// For each Record Manager Record
				foreach (KeyValuePair<string, Record> containerRecord in container.EachRecord)
				{
					Record record = containerRecord.Value;

					// No changes, skip
					if (!record.IsDirty)
					{
						continue;
					}

					// We don't want to promote Disk or Checkpoint permanence to Level
					TableBucket checkpointBucket = record.GetOrCreateBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Checkpoint));
					TableBucket levelBucket = record.GetOrCreateBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Level));

					// For each Record
					foreach (KeyValuePair<string, RecordElement> element in containerRecord.Value.EachElement)
					{
						// requireChange true means only changed elements move from Checkpoint to
						// Level.
						ProcessElementState(containerRecord.Value, element.Value, checkpointBucket, levelBucket, RecordPermanence.Level, true);
					}

					record.ValidateDirty();
				}
			}

			IStatTracker tracker = TypeRegistry.Resolve<IStatTracker>();
			tracker.OnFinishedCheckpoint();
		}

		/// <summary>
		/// Drops the Checkpoint bucket of every active record, so lookups fall back to the Level
		/// data. It then clears change states for elements whose minimum permanence is Checkpoint
		/// or lower, refreshes level stats, and reports a lost life.
		/// </summary>
		public void ClearCheckpointPermanence()
		{
			// For each container
			for (int i = 0; i < _activeContainers.Count; i++)
			{
				RecordContainer container = _activeContainers[i];

				// For each Record Manager Record
				foreach (KeyValuePair<string, Record> containerRecord in container.EachRecord)
				{
					Record record = containerRecord.Value;

					// Clear the whole bucket since nothing can be promoted to Checkpoint purely from the global mangager.
					TableBucket bucket = record.GetBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Checkpoint));
					if (bucket != null)
					{
						bucket.Clear();
					}

					// For each Record, clear its change state if the element permanence isn't acceptable.
					foreach (KeyValuePair<string, RecordElement> element in containerRecord.Value.EachElement)
					{
						RecordElement recordElement = element.Value;
						ElementMeta meta = recordElement.Meta as ElementMeta;
						if (meta == null || meta.MinPermanence > RecordPermanence.Checkpoint)
						{
							continue;
						}

						recordElement.ClearChangeState();
					}

					record.ValidateDirty();
				}
			}

			RefreshStats(RecordPermanence.Checkpoint);
			IStatTracker tracker = TypeRegistry.Resolve<IStatTracker>();
			tracker.OnLifeLost();
		}

		/// <summary>
		/// Same as the checkpoint clear but wider: it empties both the Level and Checkpoint buckets
		/// and resets elements with minimum permanence up to Level, then reports that all lives
		/// were lost.
		/// </summary>
		public void ClearLevelPermanence()
		{
			// For each container
			for (int i = 0; i < _activeContainers.Count; i++)
			{
				RecordContainer container = _activeContainers[i];

				// For each Record Manager Record
				foreach (KeyValuePair<string, Record> containerRecord in container.EachRecord)
				{
					Record record = containerRecord.Value;

					// Clear the whole bucket since nothing can be promoted to Checkpoint purely from the global mangager.
					TableBucket levelBucket = record.GetBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Level));
					if (levelBucket != null)
					{
						levelBucket.Clear();
					}

					TableBucket checkpointBucket = record.GetBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Checkpoint));
					if (checkpointBucket != null)
					{
						checkpointBucket.Clear();
					}

					// For each Record, clear its change state if the element permanence isn't acceptable.
					foreach (KeyValuePair<string, RecordElement> element in containerRecord.Value.EachElement)
					{
						RecordElement recordElement = element.Value;
						ElementMeta meta = recordElement.Meta as ElementMeta;
						if (meta == null || meta.MinPermanence > RecordPermanence.Level)
						{
							continue;
						}

						recordElement.ClearChangeState();
					}

					record.ValidateDirty();
				}
			}

			RefreshStats(RecordPermanence.Level);
			IStatTracker tracker = TypeRegistry.Resolve<IStatTracker>();
			tracker.OnAllLivesLost();
		}

		/// <summary>
		/// Does nothing outside demo builds. Otherwise it empties every bucket index from 0 through
		/// Disk in all active records.
		/// </summary>
		public void DangerZoneDemoOnlyClearSaveDataDangerZone()
		{
			if (!GameConfiguration.Instance.IsDemo)
			{
				return;
			}

			// For each container
			for (int i = 0; i < _activeContainers.Count; i++)
			{
				RecordContainer container = _activeContainers[i];

				// For each Record Manager Record
				foreach (KeyValuePair<string, Record> containerRecord in container.EachRecord)
				{
					Record record = containerRecord.Value;

					// Clear the whole bucket since nothing can be promoted to Checkpoint purely from the global mangager.
					for (int j = 0; j <= ((int)RecordPermanence.Disk); j++)
					{
						TableBucket levelBucket = record.GetBucket(RecordPermanenceHelper.GetBucketID((RecordPermanence)j));
						if (levelBucket != null)
						{
							levelBucket.Clear();
						}
					}

					// For each Record, clear its change state if the element permanence isn't acceptable.
					foreach (KeyValuePair<string, RecordElement> element in containerRecord.Value.EachElement)
					{
						RecordElement recordElement = element.Value;
						ElementMeta meta = recordElement.Meta as ElementMeta;
						if (meta == null || meta.MinPermanence > RecordPermanence.Level)
						{
							continue;
						}

						recordElement.ClearChangeState();
					}

					record.ValidateDirty();
				}
			}

			RefreshStats(RecordPermanence.Disk);
			IStatTracker tracker = TypeRegistry.Resolve<IStatTracker>();
			tracker.OnAllLivesLost();
		}

		/// <summary>
		/// Only writes pending serializer state into tables for dirty records; it copies nothing
		/// between buckets and writes nothing to disk.
		/// </summary>
		public void SerializeModifiedElements()
		{
			// For each container
			for (int i = 0; i < _activeContainers.Count; i++)
			{
				RecordContainer container = _activeContainers[i];

				// For each Record Manager Record
				foreach (KeyValuePair<string, Record> containerRecord in container.EachRecord)
				{
					Record record = containerRecord.Value;

					// For each Record
					if (!record.IsDirty)
					{
						continue;
					}

					foreach (KeyValuePair<string, RecordElement> element in containerRecord.Value.EachElement)
					{
						RecordElement recordElement = element.Value;

						if (recordElement.State == RecordElement.ChangeState.NeedsSerialization)
						{
							recordElement.SerializeToTable();
						}
					}
				}
			}
		}

		/// <summary>
		/// Each region sets its profile flag to 1; IsChapterUnlocked treats any value above 0 as
		/// unlocked.
		/// </summary>
		public void UnlockRegion(Region region)
		{
			switch (region)
			{
				case Region.Skyworld:
				{
					ProfileStats.SkyWorldUnlocked.SetValue(1);
					break;
				}
				case Region.VeggieVillage:
				{
					ProfileStats.VeggieVillageUnlocked.SetValue(1);
					break;
				}
				case Region.HolidayCanyon: 
				{ 
					ProfileStats.HolidayCanyonUnlocked.SetValue(1);
					break;
				}
				case Region.MostlyGhostly:
				{
					ProfileStats.MostlyGhostlyUnlocked.SetValue(1);
					break;
				}
				case Region.GillyIsland: 
				{
					ProfileStats.GillyIslandUnlocked.SetValue(1);
					break;
				}
				case Region.Foxington:
				{
					ProfileStats.FoxingtonUnlocked.SetValue(1);
					break;
				}
			}
		}

		/// <summary>
		/// Returns false before the profile is loaded and for any chapter name not listed below.
		/// </summary>
		public bool IsChapterUnlocked(string chapterName)
		{
			if (ProfileStats == null)
			{
				return false;
			}

			switch (chapterName)
			{
				case "chapter_a": return ProfileStats.SkyWorldUnlocked.GetIntValue() > 0;
				case "chapter_b": return ProfileStats.VeggieVillageUnlocked.GetIntValue() > 0;		
				case "chapter_c": return ProfileStats.HolidayCanyonUnlocked.GetIntValue() > 0;		
				case "chapter_d": return ProfileStats.GillyIslandUnlocked.GetIntValue() > 0;		
				case "chapter_e": return ProfileStats.MostlyGhostlyUnlocked.GetIntValue() > 0;		
				case "chapter_f": return ProfileStats.FoxingtonUnlocked.GetIntValue() > 0;		
			}

			return false;
		}

		/// <summary>
		/// An empty or null level name changes nothing. The profile total is raised only when
		/// loadTypeIsStart is true.
		/// </summary>
		public void IncrementTimesPlayed(string levelName, bool loadTypeIsStart = false)
		{
			if (!string.IsNullOrEmpty(levelName))
			{
				AddTemporaryActiveContainer(levelName);
				LevelInfo info = GetOrCreateLevelInfo(levelName);
				info.LevelStats.TimesPlayed.Increment(1);

				if (loadTypeIsStart)
				{
					ProfileStats.TimesPlayed.Increment(1);
				}
			}
		}
		/// <summary>
		/// TotalLevelsCompleted grows only on the first completion. With LevelCompletion at 0 the
		/// total gains 1 and completion becomes 1; a later finish sees 1 and leaves the total
		/// unchanged. The level's coins and points are added to the profile on every finish.
		/// </summary>
		private void ProcessEndOfLevel()
		{
			if (LevelStats.LevelCompletion.GetIntValue() <= 0)
			{
				ProfileStats.TotalLevelsCompleted.Increment(1);
			}
			LevelStats.LevelCompletion.Increment(1);
			LevelStats.LevelUnlocked.Increment(1);
			ProfileStats.PendingCoins.Increment(LevelStats.TotalCoins.GetValue());
			ProfileStats.TotalPoints.Increment(LevelStats.TotalPoints.GetValue());
			IStatTracker tracker = TypeRegistry.Resolve<IStatTracker>();
			if (tracker != null)
			{
				tracker.OnFinishedLevel();
			}
		}

		void DeactivateTempContainers()
		{
			// The current level's container stays active even if it was also added as temporary;
			// the temporary list is emptied either way.
			for (int i = 0; i < _tempContainers.Count; i++)
			{
				RecordContainer container = _tempContainers[i];
				if (container == ActiveLevelContainer)
				{
					continue;
				}

				RemoveActiveContainer(container);
			}
			_tempContainers.Clear();
		}
		/// <summary>
		/// Only elements whose minimum permanence is Disk and that still need serialization are
		/// written into their tables here. The disk write runs only if at least one such element
		/// was serialized.
		/// </summary>
		public void Save()
		{
			bool dataChanged = false;

			for (int i = 0; i < _activeContainers.Count; i++)
			{
				RecordContainer container = _activeContainers[i];
				// For each Record Manager Record
				foreach (KeyValuePair<string, Record> containerRecord in container.EachRecord)
				{
					Record record = containerRecord.Value;

					// No changes, skip
					if (!record.IsDirty)
					{
						continue;
					}

					foreach (KeyValuePair<string, RecordElement> element in containerRecord.Value.EachElement)
					{
						RecordElement recordElement = element.Value;

						// This record has no changes.
						if (recordElement.State == RecordElement.ChangeState.None)
						{
							continue;
						}

						// Ignore anything else in the records. We have three cases here.
						//   1. Element's minimum permanence is level, we ignore everything since we only write disk writes here.
						//   2. Element's maximum permanence is level, we ignore everything since it's at the wrong minimum permanence (it's in the wrong bucket)
						//   3. Element's maximum permanence is disk, we need to write it out.
						ElementMeta meta = recordElement.Meta as ElementMeta;
						if (meta == null)
						{
							continue;
						}

						if (meta.MinPermanence < RecordPermanence.Disk)
						{ 
							continue;
						}

						if (recordElement.State == RecordElement.ChangeState.NeedsSerialization)
						{
							recordElement.SerializeToTable();
							dataChanged = true;
						}
					}

					record.ValidateDirty();
				}
			}

			if (dataChanged)
			{
				DoDiskWrite();
			}

			DeactivateTempContainers();
		}

		/// <summary>
		/// Always writes to disk, after the end-of-level stats are applied and every active record
		/// has been promoted through Level to Disk.
		/// </summary>
		public void SaveEndOfLevel()
		{
			DebugPlayful.LogError("[SuperLuckyRecordManager] SaveEndOfLevel()");
			if (ActiveLevelContainer == null)
			{
				DebugPlayful.LogError("Tried to save end of level, but there was no ActiveLevelBucket!");
				SetActiveLevelContainer(GameScenesInterface.PersistentLevelName);
			}

			ProcessEndOfLevel();
			UpgradeToMaximumPermanence();

			DoDiskWrite();

			DeactivateTempContainers();
		}

		/// <summary>
		/// The global coin stat is rewarded before the Disk bucket is written, so the write
		/// includes its result.
		/// </summary>
		void DoDiskWrite()
		{
			ProfileStats.RewardGlobalCoinStat();
			_diskSerializer.Write(_recordManager, RecordPermanenceHelper.GetBucketID(RecordPermanence.Disk));
		}

		/// <summary>
		/// Called once the Disk bucket has been read, or directly by Panic. The StreamError is only
		/// logged, and the profile container is rebuilt in the same way in every case.
		/// </summary>
		void OnReadComplete(StreamError error)
		{
			DebugPlayful.LogErrorFormat("[SuperLuckyRecordManager] OnReadComplete {0}", error);

            // The old coin count is read before ProfileStats is replaced below, because the new
            // stats object reads from the freshly loaded record.
            int saveFilePrevCoins = 0; //Don't forget your coins after deleting save
            if (ProfileStats != null)
            {
                saveFilePrevCoins = ProfileStats.LifetimeCoins.GetIntValue();
            }

            ProfileRecordContainer = _recordManager.GetOrCreateRecordContainer("Profile");
			AddActiveContainer(ProfileRecordContainer);

			Record profileRecord = ProfileRecordContainer.GetOrCreateRecord("ProfileStats");
			ElementRegister profileRegister = new ElementRegister(this, profileRecord);
			RecordStatManager profileStatManager = new RecordStatManager(profileRegister);
			ProfileStats = new SuperLuckyProfileStats(profileStatManager);
			ProfileStatManager = profileStatManager;

            if (SaveFileJustWiped)
            {
                ProfileStats.LifetimeCoins.SetValue(saveFilePrevCoins);
            }

			GlobalBlackboard = new Blackboard(true);
			// The profile-level elements are registered at Disk-only permanence, so their tables
			// live in the Disk bucket and Save writes them out when they change.
			RecordElement globalBlackboardRecordElement = profileRegister.RegisterElement("GlobalBlackboard", GlobalBlackboard, RecordPermanence.Disk, RecordPermanence.Disk);
			GlobalBlackboard.SetRecordElement(globalBlackboardRecordElement);

			if (!SaveFileJustWiped)
			{
				UnlockableContentManager.Instance.ClearSaveState();
			}

			// Unlock Progress & Achievements
			RecordElement unlockableContentManagerElement = profileRegister.RegisterElement("UnlockManager", UnlockableContentManager.Instance, RecordPermanence.Disk, RecordPermanence.Disk);
			UnlockableContentManager.Instance.SetRecordElement(unlockableContentManagerElement, SaveFileJustWiped);

			PlayerCostumeManager.Instance.ClearSaveState();
			RecordElement costumeString = profileRegister.RegisterElement("PlayerCostumeManagerv2", PlayerCostumeManager.Instance, RecordPermanence.Disk, RecordPermanence.Disk);
			PlayerCostumeManager.Instance.SetRecordElement(costumeString);
			SaveFileJustWiped = false;
		}

		/// <summary>
		/// Builds the profile objects immediately, as if no save file existed.
		/// </summary>
		void Panic()
		{
			OnReadComplete(StreamError.DoesNotExist);
		}

		/// <summary>
		/// ActiveLevelContainer is not cleared here, so Initialize sees it and recreates it by ID
		/// inside the new RecordManager.
		/// </summary>
		public void ReInitialize()
		{
			_initialized = false;
			_activeContainers.Clear();
			_tempContainers.Clear();
			_levelInfo.Clear();
			Initialize();
		}

		/// <summary>A way for tests (and potentially other scenes) to clear out state SuperLuckyRecordManager holds so that all non-unity serializable data resets in between scene loads.</summary>
		public void Unload()
		{
			_initialized = false;

			_recordManager = null;
			_diskSerializer = null;
			_jsonSerializer = null;

			_levelStatManager = null;

			_activeContainers.Clear();
			_tempContainers.Clear();
			
			_levelInfo.Clear();
		}

		/// <summary>
		/// Guarded by _initialized, so repeated calls do nothing until ReInitialize or Unload
		/// resets the flag.
		/// </summary>
		public void                                                                                                                                                                                                                                                                                   Initialize()
		{
			if (_initialized)
			{
				return;
			}
			_initialized = true;

			_recordManager = new RecordManager();
			_recordManager.SetState(InitializationState.Initializing);
			_diskSerializer = new RecordManagerStorageSerializer();
			_jsonSerializer = new RecordManagerJsonSerializer();

			// Always read the persistence bucket on start
			_diskSerializer.Read(_recordManager, RecordPermanenceHelper.GetBucketID(RecordPermanence.Disk), OnReadComplete);
			// A level container left over from before a re-initialization belongs to the old
			// RecordManager, so it is looked up again by ID.
			if (ActiveLevelContainer != null)
			{
				UnityEngine.Debug.LogErrorFormat("ACTIVE LEVEL CONTAINER ALREADY EXISTS. RE-INITIALIZING IT AS {0}", ActiveLevelContainer.ID);
				SetActiveLevelContainer(ActiveLevelContainer.ID);
			}
		}
		/// <summary>
		/// Sets the static Instance and hooks the platform quit request only when a lifecycle
		/// manager is registered.
		/// </summary>
		private void Awake()
		{
			Instance = this;

			PlatformLifecycleManager lifecycleManager = TypeRegistry.Resolve<PlatformLifecycleManager>();
			if (lifecycleManager != null)
			{
				lifecycleManager.OnWantsToQuit += HandleQuitRequest;
			}
        }
	}

	/// <summary>
	/// Holds one record's tables for a single permanence level, keyed by element ID.
	/// </summary>
	public class TableBucket
	{
		public TableBucket(Record parentRecord)
		{
			ParentRecord = parentRecord;
		}

		public int TableCount { get { return _tables.Count; } }
		public IEnumerable<KeyValuePair<string, ObjectTable>> EachTable
		{
			get
			{
				foreach (KeyValuePair<string, ObjectTable> kvp in _tables)
				{
					yield return kvp;
				}
			}
		}

		public Record ParentRecord { get; private set; }

		/// <summary>
		/// Dirtiness is tracked on the parent record, which the save passes check before visiting
		/// elements; a bucket without a parent ignores the call.
		/// </summary>
		public void MarkDirty()
		{
			if (ParentRecord != null)
			{
				ParentRecord.MarkDirty();
			}
		}

		/// <summary>
		/// Adds or overwrites tables from the other bucket but never removes tables that exist only
		/// here.
		/// </summary>
		public void CopyFrom(TableBucket bucket)
		{
			foreach (KeyValuePair<string, ObjectTable> kvp in bucket._tables)
			{
				GetOrCreateTable(kvp.Key, kvp.Value);
			}
		}

		/// <summary>
		/// Drops every table, so later lookups by ID fall through to the more permanent buckets.
		/// </summary>
		public void Clear()
		{
			_tables.Clear();
		}

		/// <summary>
		/// Updates only tables already present here, and drops those the other bucket lacks. Tables
		/// found only in the other bucket are not added. For example, with {a, b} here and {b, c}
		/// there, the result holds b with c's bucket's contents.
		/// </summary>
		public void ReplaceWith(TableBucket bucket)
		{
			List<string> missingKeys = null;

			foreach (KeyValuePair<string, ObjectTable> kvp in _tables)
			{
				ObjectTable otherTable = bucket.GetExistingTable(kvp.Key);
				if (otherTable != null)
				{
					kvp.Value.CopyTable(otherTable);
				}
				else
				{
					if (missingKeys == null)
					{
						missingKeys = new List<string>();
					}
					missingKeys.Add(kvp.Key);
				}
			}

			// This isn't a critical operation, but it won't actually clobber outdated keys, so we need to remove them.
			if (missingKeys != null)
			{
				for (int i = 0; i < missingKeys.Count; i++)
				{
					_tables.Remove(missingKeys[i]);
				}
			}
		}

		public ObjectTable GetExistingTable(string id)
		{
			ObjectTable result;
			_tables.TryGetValue(id, out result);

			return result;
		}
		/// <summary>
		/// With toCopy, a new table is built from it and an existing table is overwritten from it;
		/// without toCopy, an existing table is returned unchanged.
		/// </summary>
		public ObjectTable GetOrCreateTable(string id, ObjectTable toCopy = null)
		{
			ObjectTable result;
			_tables.TryGetValue(id, out result);

			if (result == null)
			{
				result = new ObjectTable(this, toCopy);
				_tables[id] = result;
			}
			else if (toCopy != null)
			{
				result.CopyTable(toCopy);
			}

			return result;
		}

		Dictionary<string, ObjectTable> _tables = new Dictionary<string, ObjectTable>();
	}
}
