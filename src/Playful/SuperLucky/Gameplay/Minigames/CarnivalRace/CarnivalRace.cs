/*
 * Keeps the state of a lap race run between waypoints. CarnivalRaceManager holds the ordered ring
 * of waypoints and the racers, adds the player as a racer on Start, and starts the race when the
 * start trigger arrives. Waypoints call SetNextWaypoint as racers pass them, ExecuteLapEvent for
 * the player's laps, and SendRaceComplete once a racer wins; that call sends the player or
 * opponent trigger and resets every racer. Update re-sorts the racers by progress each frame.
 */
using System;
using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Minigames.CarnivalRace
{
    [Serializable]
    public class CarnivalRaceLapEvent
    {
        [Tooltip("The trigger to send when the player completes the numbered lap.")]
        [EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
        public string TriggerToSend;

        /// <summary>
        /// This is matched against a racer's CurrentLap, which starts at 0 after a reset and only
        /// counts up, so the default of -1 never fires.
        /// </summary>
        public int LapCount = -1;
    }
    
    public class CarnivalRaceManager : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The trigger received when the race should start.")]
        [EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
        private string _startTrigger;

        public int NumberOfLaps = 3;
        [SerializeField]
        [Tooltip("The trigger to send when the player wins the race.")]
        [EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
        private string _triggerToSendPlayer;
        [SerializeField]
        [Tooltip("The trigger to send when an opponent wins the race.")]
        [EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
        private string _triggerToSendOpponent;

        [SerializeField]
        private CarnivalRaceLapEvent[] _lapEvents;

        [HideInInspector]
        public CarnivalRacer Winner;
        [HideInInspector]
        public bool RaceStarted;

        [SerializeField]
        private List<CarnivalRacer> _racers = new List<CarnivalRacer>();
        [SerializeField]
        private CarnivalRaceWaypoint[] _waypoints;

        private void Start()
        {
            SharedTrigger.Listen(this, OnRaceStart, _startTrigger);

            // EnsureComponent gives the player a CarnivalRacer, which is linked back to this
            // manager before all racers are reset.
            CarnivalRacer player = PlayerController.Instance.transform.EnsureComponent<CarnivalRacer>();
            if (player != null)
            {
                _racers.Add(player);
                player.MyManager = this;
            }
            
            InitializeRacers();
        }

        private void OnRaceStart()
        {
            RaceStarted = true;
        }
        
        private void Update()
        {
            // CompareTo returns -1 for the racer further ahead, so after sorting the leader is
            // first.
            _racers.Sort(SortByProgress);
        }
        
        private static int SortByProgress(CarnivalRacer racer1, CarnivalRacer racer2)
        {
            return racer1.CompareTo(racer2);
        }

        public int GetWaypointIndex(CarnivalRaceWaypoint waypoint)
        {
            for (int i = 0; i < _waypoints.Length; i++)
            {
                if (waypoint == _waypoints[i])
                {
                    return i;
                }
            }

            // A return of -1 means the waypoint is not in _waypoints.
            return -1;
        }

        public CarnivalRaceWaypoint GetNextWaypoint(CarnivalRacer racer)
        {
            if (racer.CurrentWaypointIndex < 0 || racer.CurrentWaypointIndex >= _waypoints.Length)
            {
                DebugPlayful.LogError($"GetNextWaypoint - racer {racer.name} has an invalid waypoint of {racer.CurrentWaypointIndex}");
                return null;
            }

            // The index wraps to the start of the ring: with 5 waypoints, index 4 leads to index
            // 0.
            int nextIndex = (racer.CurrentWaypointIndex + 1) % _waypoints.Length;
            return _waypoints[nextIndex];
        }

        public void SendRaceComplete()
        {
            CarnivalRacer player = PlayerController.Instance.GetComponentInChildren<CarnivalRacer>();

            // The player wins only if Winner is the CarnivalRacer found under the player; any
            // other winner sends the opponent trigger.
            if (player != null && Winner == player)
            {
                SharedTrigger.Send(this, _triggerToSendPlayer);
            }
            else
            {
                SharedTrigger.Send(this, _triggerToSendOpponent);
            }

            InitializeRacers();
            // Waypoints ignore racers until the start trigger sets this again.
            RaceStarted = false;
        }

        private void InitializeRacers()
        {
            for (int i = 0; i < _racers.Count; i++)
            {
                // Every racer begins on the last waypoint, so its next waypoint wraps to index 0.
                _racers[i].CurrentWaypointIndex = _waypoints.Length - 1;
                _racers[i].CurrentWaypoint = _waypoints[_racers[i].CurrentWaypointIndex];
                _racers[i].NextWaypoint = GetNextWaypoint(_racers[i]);
                _racers[i].CurrentLap = 0;
            }
        }

        public void SetNextWaypoint(CarnivalRacer racer, CarnivalRaceWaypoint waypoint, int waypointIndex)
        {
            racer.CurrentWaypoint = waypoint;
            racer.CurrentWaypointIndex = waypointIndex;
            racer.NextWaypoint = GetNextWaypoint(racer);
        }

        public void ExecuteLapEvent(int currentLap)
        {
            for (int i = 0; i < _lapEvents.Length; i++)
            {
                if (currentLap == _lapEvents[i].LapCount)
                {
                    // Only the first lap event with a matching count is sent.
                    SharedTrigger.Send(this, _lapEvents[i].TriggerToSend);
                    return;
                }
            }
        }
    }
}
