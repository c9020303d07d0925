/*
 * Advances a racer through the race when it enters this waypoint's trigger, counting laps at the
 * finish line and declaring a winner.
 */
using UnityEngine;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Gameplay.Minigames.CarnivalRace
{
    public class CarnivalRaceWaypoint : MonoBehaviour
    {
        [SerializeField]
        private CarnivalRaceManager _raceManager;
        [SerializeField]
        private CarnivalRaceWaypoint[] _acceptablePreviousWaypoints;
        [SerializeField]
        private bool _finishLine;

        private int _waypointIndex;

        private void Start()
        {
            // Cached once, and it is -1 if the manager's _waypoints array does not contain this
            // waypoint.
            _waypointIndex = _raceManager.GetWaypointIndex(this);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!_raceManager.RaceStarted)
            {
                return;
            }
            
            // Lap events are sent only for colliders tagged Player.
            bool isPlayer = string.CompareOrdinal("Player", other.tag) == 0;

            CarnivalRacer racer = other.GetComponentInChildren<CarnivalRacer>();

            if (racer == null)
            {
                // if the function didn't find it in the children, check the parents of the collider
                // sometimes unity reports the collisions from the parts of the player rather than the root
                racer = other.GetComponentInParent<CarnivalRacer>();

                if (racer == null)
                {
                    DebugPlayful.LogError("CarnivalRacer component not found! ------ Waypoint:" + name + " ------- Collider:" + other.name);
                    return;
                }
            }

            // check if this is an acceptable preceeding waypoint
            bool acceptable = false;
            // A racer moves on only if its current waypoint is listed as an allowed predecessor,
            // so entering out of order changes nothing.
            for (int i = 0; i < _acceptablePreviousWaypoints.Length; i++)
            {
                if (_acceptablePreviousWaypoints[i] == racer.CurrentWaypoint)
                {
                    acceptable = true;
                    break;
                }
            }

            if (acceptable == false)
            {
                return;
            }

            _raceManager.SetNextWaypoint(racer, this, _waypointIndex);

            if (_finishLine == true)
            {
                racer.CurrentLap++;

                if (isPlayer)
                {
                    _raceManager.ExecuteLapEvent(racer.CurrentLap);
                }
                
                // With NumberOfLaps at 3, the win comes on the crossing that raises CurrentLap
                // from 3 to 4, counting from the reset value of 0.
                if (racer.CurrentLap > _raceManager.NumberOfLaps)
                {
                    _raceManager.Winner = racer;
                    // SendRaceComplete resets all racers and stops the race, so later crossings
                    // are ignored until the next start trigger.
                    _raceManager.SendRaceComplete();
                }
            }
        }
    }
}
