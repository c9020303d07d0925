/*
 * Collects gameplay stat events in a queue with two tiers, so that events posted since the last
 * checkpoint can be dropped when a life is lost while checkpointed ones survive. PostStatEvent
 * queues into the Checkpoint tier, OnFinishedCheckpoint moves those events to the Level tier,
 * OnLifeLost keeps only the Checkpoint events that persist after death, and OnAllLivesLost empties
 * both tiers. OnFinishedLevel flushes: queued events are merged by type, then each merged event is
 * handed to the processors registered for its runtime type. ForcePostStatEvent skips the queue
 * entirely. Stat values are read and written through the profile record manager's disk and run
 * stores.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Playful.Unity;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.Unity.Utility;
using Playful.SuperLucky.Records;
using static Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement;

namespace Playful.SuperLucky.StatTracking {
  public class StatTracker : IStatTracker {

    /// <summary>
    /// Holds posted events until a flush; the lifecycle methods below fill, move and clear its
    /// tiers.
    /// </summary>
    private EventQueue _eventQueue = new EventQueue();
    /// <summary>
    /// Scratch list used during TriggerFlush to hold one entry per merged group; it is cleared at
    /// the end of each flush.
    /// </summary>
    private List<IStatEvent> _mergedStatEvents = new List<IStatEvent>();

    /// <summary>
    /// Maps the hash code of an event Type to its processors; DoProcess looks up the event's exact
    /// runtime type, so a processor registered under a base type or interface is not found for a
    /// derived event.
    /// </summary>
    private Dictionary<int, List<IStatEventProcessor>> _immediateEventProcessors = new Dictionary<int, List<IStatEventProcessor>>();

    public StatTracker() {
      // Ready to go on instantiation.
    }

    // Add the stat event to the list.
    public void PostStatEvent(IStatEvent statEvent) {
      // Queued events are not processed until TriggerFlush, so a life lost before the next
      // checkpoint can discard them.
      _eventQueue.QueueEvent(statEvent, EventQueue.Permanence.Checkpoint);
    }

    public void ForcePostStatEvent(IStatEvent statEvent, string id = "") {
      // Bypasses queueing and merging: the event reaches its processors now and cannot be undone
      // by OnLifeLost or OnAllLivesLost; id is forwarded to each Process call.
      DoImmediateEventProcess(statEvent, id);
    }

    public void OnFinishedCheckpoint() {
      // Hit a checkpoint! Graduate all events.
      _eventQueue.GraduatePermanence(EventQueue.Permanence.Checkpoint);
    }

    public void OnFinishedLevel() {
      // Flushes every queued event from both tiers, checkpointed or not, to the processors.
      TriggerFlush();
      SendXboxEvents();
      CheckAchievements();
    }

    public void OnLifeLost() {
      // Drops Checkpoint-tier events unless PersistsAfterDeath returns true; Level-tier events,
      // already moved there by a checkpoint, stay.
      _eventQueue.ResetPermanenceLevel(EventQueue.Permanence.Checkpoint);
    }

    public void OnAllLivesLost() {
      // Discards both tiers without processing anything.
      _eventQueue.ClearAllQueues();
    }

    public void ResetToLastSave() {
      LogStats();
      // Only the merged list is cleared; the events in _eventQueue are left as they are.
      _mergedStatEvents.Clear();
    }

    public void TriggerFlush() {
      // Apply all of the queued stat events.
      List<IStatEvent> _queuedEvents = _eventQueue.GetAllEvents();
      for (int i = 0; i < _queuedEvents.Count; ++i) {
        // Each event is either folded into an earlier merged entry or appended as a new one.
        MergeStat(_queuedEvents[i]);
      }
      for (int i = 0; i < _mergedStatEvents.Count; ++i) {
        // Only merged entries are processed; an event that merged is not in this list, so it
        // reaches processors only through what MergeWith did with the existing entry.
        DoImmediateEventProcess(_mergedStatEvents[i]);
      }
      // Both tiers and the merged list are emptied so a later flush does not process the same
      // events again.
      _eventQueue.ClearAllQueues();
      _mergedStatEvents.Clear();
    }

    public void RegisterImmediateProcessor<T>(IStatEventProcessor eventProcessor) {
      // Keyed by the type's hash code to match the lookup in DoProcess.
      var hashcode = typeof(T).GetHashCode();

      if (!_immediateEventProcessors.TryGetValue(hashcode, out var list)) {
        list = new List<IStatEventProcessor>();
        _immediateEventProcessors.Add(hashcode, list);
      }
      // Registering the same processor twice for one type is ignored, so it is not called twice
      // per event.
      if (!list.Contains(eventProcessor)) {
        list.Add(eventProcessor);
      }
    }

    public float GetStatValue(string key, bool diskStat = false) {
      // diskStat selects the DiskStats store; otherwise the RunStats store is read.
      if (diskStat) {
        return SuperLuckyRecordManager.Instance.ProfileStatManager.DiskStats.GetStat(key);
      } else {
        return SuperLuckyRecordManager.Instance.ProfileStatManager.RunStats.GetStat(key);
      }
    }

    public float GetStatValueAnywhere(string key) {
      // DiskStats is checked first; if it lacks the key, the result is whatever
      // RunStats.TryGetStat writes to value.
      if (SuperLuckyRecordManager.Instance.ProfileStatManager.DiskStats.TryGetStat(key, out float value)) {
        return value;
      }
      SuperLuckyRecordManager.Instance.ProfileStatManager.RunStats.TryGetStat(key, out value);
      return value;
    }

    public void UpdateStat(string key, float statValue, RecordStatManager.StatStorage.UpdateType updateType, bool diskStat = false) {
      RecordStatManager profileStatManager = SuperLuckyRecordManager.Instance.ProfileStatManager;
      if (diskStat) {
        profileStatManager.DiskStats.UpdateStat(key, statValue, updateType);
      } else {
        profileStatManager.RunStats.UpdateStat(key, statValue, updateType);
      }
      // Raised after every update, whichever store was written, so listeners can re-evaluate
      // progress.
      GlobalEvents.Node.SendEvent(new GameProgressChangedEvent());
    }

    private void CheckAchievements() {

    }

    private void SendXboxEvents() {

    }

    /// <summary>
    /// Linear search for the first merged entry of the same runtime type that CanMergeWith accepts;
    /// e.g. queued [A1, B1, A2] with A2 mergeable into A1 leaves the merged list as [A1, B1].
    /// </summary>
    private void MergeStat(IStatEvent statEvent) {
      // Attempt merge.
      for (int i = 0; i < _mergedStatEvents.Count; ++i) {
        if (statEvent.GetType() == _mergedStatEvents[i].GetType() && statEvent.CanMergeWith(_mergedStatEvents[i])) {
          statEvent.MergeWith(_mergedStatEvents[i]);
          return;
        }
      }
      _mergedStatEvents.Add(statEvent);
    }

    private void DoImmediateEventProcess(IStatEvent statEvent, string id = "") {
      DoProcess(statEvent, _immediateEventProcessors, id);
    }

    /// <summary>
    /// Each processor is passed to the event's own Process method, so the event picks the handling
    /// for its type; processors run in registration order.
    /// </summary>
    private void DoProcess(IStatEvent statEvent, Dictionary<int, List<IStatEventProcessor>> visitorsMap, string id = "") {
      int hashcode = statEvent.GetType().GetHashCode();
      if (visitorsMap.TryGetValue(hashcode, out var visitorsList)) {
        for (int i = 0; i < visitorsList.Count; ++i) {
          statEvent.Process(visitorsList[i], id);
        }
      }
    }

    private void LogStats() {
      // Any exception is caught and dropped, so logging does not stop the clear in
      // ResetToLastSave.
      try {
        var currentLevelStats = SuperLuckyRecordManager.Instance.CurrentLevelStatManager.RunStats.Stats;
        foreach (var entry in currentLevelStats) {
        }
        for (int i = 0; i < _mergedStatEvents.Count; ++i) {
          _mergedStatEvents[i].DebugLog();
        }
      } catch {
      }
    }

    /// <summary>
    /// Keeps one list per Permanence tier; the constructor creates both lists, and
    /// GraduatePermanence indexes them directly.
    /// </summary>
    public class EventQueue {

      /// <summary>
      /// Starting capacity of each tier list; GetAllEvents reserves this times the tier count.
      /// </summary>
      private const int InitialListSize = 1000;

      private Dictionary<Permanence, List<IStatEvent>> _storage = new Dictionary<Permanence, List<IStatEvent>>();

      public EventQueue() {
        ClearAllQueues();
      }

      public void QueueEvent(IStatEvent e, Permanence p) {
        List<IStatEvent> list = null;
        if (!_storage.TryGetValue(p, out list)) {
          list = new List<IStatEvent>(InitialListSize);
        }
        list.Add(e);
      }

      /// <summary>
      /// Returns 0 for a tier that has no list.
      /// </summary>
      public int QueuedEventCount(Permanence p) {
        List<IStatEvent> list = null;
        if (_storage.TryGetValue(p, out list)) {
          return list.Count;
        }
        return 0;
      }

      /// <summary>
      /// Moves every event in tier p to the next tier, e.g. Checkpoint (0) to Level (1); for Level
      /// the next value is Max, so nothing moves.
      /// </summary>
      public void GraduatePermanence(Permanence p) {
        int permanenceInt = (int)p;
        if (permanenceInt >= (int)Permanence.Max) { return; }
        Permanence nextPermanence = (Permanence)(permanenceInt + 1);
        if (nextPermanence == Permanence.Max) { return; }

        // The indexer throws KeyNotFoundException if a tier is missing; ClearAllQueues in the
        // constructor creates both tiers.
        List<IStatEvent> list = _storage[p];
        List<IStatEvent> target = _storage[nextPermanence];
        target.AddRange(list);
        // Clearing the source keeps GetAllEvents from returning the moved events twice.
        list.Clear();
      }

      public void ClearAllQueues() {
        // resetAll replaces each tier with a new empty list and ignores PersistsAfterDeath.
        ResetPermanenceLevel(Permanence.Checkpoint, true);
        ResetPermanenceLevel(Permanence.Level, true);
      }

      public List<IStatEvent> GetAllEvents() {
        // Capacity is 1000 times 2 tiers, so 2000.
        List<IStatEvent> stats = new List<IStatEvent>(InitialListSize * (int)Permanence.Max);
        stats.AddRange(GetEventsForPermanence(Permanence.Checkpoint));
        stats.AddRange(GetEventsForPermanence(Permanence.Level));
        return stats;
      }

      public List<IStatEvent> GetEventsForPermanence(Permanence p) {
        List<IStatEvent> ret = null;
        _storage.TryGetValue(p, out ret);
        // Returns the stored list itself rather than a copy, or null if the tier has no list.
        return ret;
      }

      public void ResetPermanenceLevel(Permanence p, bool resetAll = false) {
        List<IStatEvent> list = null;
        if (!resetAll && _storage.TryGetValue(p, out list)) {
          // Keep only the events that survive a death.
          List<IStatEvent> kept = new List<IStatEvent>(InitialListSize);
          for (int i = 0; i < list.Count; ++i) {
            if (list[i].PersistsAfterDeath()) {
              kept.Add(list[i]);
            }
          }
          _storage[p] = kept;
        } else {
          // This branch also runs when a tier has no list yet, which is how the constructor
          // creates both tiers.
          _storage[p] = new List<IStatEvent>(InitialListSize);
        }
      }

      /// <summary>
      /// Order matters: GraduatePermanence moves events to the next value, and Max counts the tiers
      /// rather than naming one.
      /// </summary>
      public enum Permanence {
        Checkpoint,
        Level,
        Max
      }
    }
  }
}
