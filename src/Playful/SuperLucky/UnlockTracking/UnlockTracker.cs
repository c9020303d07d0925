/*
 * Tracks which Unlockable assets loaded from the UnlockableData resources folder have had their
 * requirements met, and announces each newly met one as floating text above the player. Each
 * GameProgressChangedEvent rescans every entry that is still locked, flags the ones whose
 * requirements are now complete and appends them to a queue. Update then drains that queue one
 * entry at a time, with at least _unlockQueueTimer seconds between announcements, so several
 * unlocks from one event are shown in turn rather than together. IsItemUnlocked answers from the
 * same flags, which only change when such an event arrives.
 */
using Playful.SuperLucky.Gameplay.GameProgress;
using static Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Gameplay.Player;
using System.Collections.Generic;
using UnityEngine;
using Playful.Unity.Events;
using Playful.Unity.Storage;
using Playful.SuperLucky.Data;
using Playful.Unity;
using Playful.Events;
using Playful.SuperLucky.DownloadableContent;

namespace Playful.SuperLucky.UnlockTracking
{
    public class UnlockTracker : Element
    {
        /// <summary>
        /// Set by the first tracker to wake; any later instance leaves it pointing at the first
        /// one.
        /// </summary>
        public static UnlockTracker Instance = null;

        /// <summary>
        /// Pairs an Unlockable asset with a flag that goes from false to true once and is never
        /// cleared here.
        /// </summary>
        public class UnlockableObject
        {
            public Unlockable Unlockable;
            public bool IsUnlocked;

            public UnlockableObject(Unlockable unlockable)
            {
                Unlockable = unlockable;
                IsUnlocked = false;
            }

            public void MarkUnlocked()
            {
                IsUnlocked = true;
            }
        }


        private Object[] _unlockables;
        private List<UnlockableObject> _unlockableObjects = new List<UnlockableObject>();
        /// <summary>
        /// Entries waiting to be announced, in the order they were flagged; index 0 is shown next.
        /// </summary>
        private List<UnlockableObject> _unlockNotifyQueue = new List<UnlockableObject>();
        [SerializeField] private float _unlockQueueTimer = 5.0f;
        /// <summary>
        /// With the default 5 second timer, Update compares Time.time against -10 + 5 = -5, so the
        /// first queued unlock is shown at once.
        /// </summary>
        private float _lastTimeNotifyUnlocked = -10.0f;  // Set this so that we can trigger an unlock from the start.

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        private void Start()
        {
            GlobalEvents.Node.RegisterEventHandler<GameProgressRequirement.GameProgressChangedEvent>(OnUnlockNotifyEvent);

            // Only assets that are Unlockable are tracked and anything else in the folder is
            // skipped; scan and queue order follow what LoadAll returns.
            _unlockables = Resources.LoadAll("UnlockableData");
            foreach (Object unlockable in _unlockables)
            {
                Unlockable data = unlockable as Unlockable;
                if (data != null)
                {
                    _unlockableObjects.Add(new UnlockableObject(data));
                }
            }
        }

        private void OnEnable()
        {
          // Register for scene change notifications
          GameConfiguration.OnAllScenesLoaded += OnLevelFinishedLoading;
        }

        private void OnDisable()
        {
          // Cleanup
          GameConfiguration.OnAllScenesLoaded -= OnLevelFinishedLoading;
        }

        private void OnLevelFinishedLoading()
        {
          // Cleanup to avoid receiving of the same event twice
          GlobalEvents.Node.RemoveEventHandler<GameProgressRequirement.GameProgressChangedEvent>(OnUnlockNotifyEvent);

          // And register again
          GlobalEvents.Node.RegisterEventHandler<GameProgressRequirement.GameProgressChangedEvent>(OnUnlockNotifyEvent);
        }

        private void Update()
        {
            // Example: if the last announcement was at 12.0 s with a 5 s timer, nothing more is
            // shown until Time.time reaches 17.0 s.
            if (_unlockNotifyQueue.Count == 0 || Time.time < _lastTimeNotifyUnlocked + _unlockQueueTimer)
                return;

            DoSingleNotifyUnlock(_unlockNotifyQueue[0]);
            _unlockNotifyQueue.RemoveAt(0);
        }

        private void DoSingleNotifyUnlock(UnlockableObject unlockableObject)
        {
            // Needs PlayerController.Instance; the text appears two units above the player, and
            // the star-burst effect is attached to the spawned text object.
            GameObject scoreItem = Score.Show(
                unlockableObject.Unlockable.UnlockString,
                PlayerController.Instance.transform.position + (Vector3.up * 2.0f),
                Color.white,
                1.0f,
                true,
                "UI/UIScoreFlyoffLong"
            );
            Effect.Play("StarBurst_Loop", scoreItem.transform, scoreItem.transform.position);

            // Stamping the time here is what spaces out the next queued announcement in Update.
            _lastTimeNotifyUnlocked = Time.time;
        }

        private void OnUnlockNotifyEvent(GameProgressRequirement.GameProgressChangedEvent e)
        {
            foreach (UnlockableObject unlockableObject in _unlockableObjects)
            {
                // Check if we can change any unlocks.
                if (!unlockableObject.IsUnlocked && unlockableObject.Unlockable.AreUnlockRequirementsComplete())
                {
                    // Marking right away keeps later events from queueing the same entry twice,
                    // and IsItemUnlocked reports it as unlocked before its announcement has
                    // played.
                    _unlockNotifyQueue.Add(unlockableObject);
                    unlockableObject.MarkUnlocked();
                }
            }
        }

        /// <summary>
        /// Matches by reference against the loaded assets; an Unlockable that was not found in the
        /// folder reports false.
        /// </summary>
        public bool IsItemUnlocked(Unlockable unlockable)
        {
            for (int i = 0; i < _unlockableObjects.Count; ++i)
            {
                UnlockableObject unlockableObject = _unlockableObjects[i];
                if (unlockable == unlockableObject.Unlockable)
                {
                    return unlockableObject.IsUnlocked;
                }
            }

            return false;
        }
    }
}
