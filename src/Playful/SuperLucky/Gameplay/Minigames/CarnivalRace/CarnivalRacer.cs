/*
 * Holds one racer's lap, waypoint position and next target, and ranks racers for the manager's
 * sort.
 */
using UnityEngine;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.Gameplay.Minigames.CarnivalRace
{
    public class CarnivalRacer : MonoBehaviour
    {
        public CarnivalRaceManager MyManager;

        [HideInInspector]
        public int CurrentLap;
        [HideInInspector]
        public int CurrentWaypointIndex;
        
        //////////////////////////////////////////////////////////////////////////
        // 
        // HideInInspector
        //
        //////////////////////////////////////////////////////////////////////////
        
        [HideInInspector]
        public CarnivalRaceWaypoint NextWaypoint;
        [HideInInspector]
        public CarnivalRaceWaypoint CurrentWaypoint;

        private void Start() 
        {
            if (MyManager == null) DebugPlayful.LogError("ERROR: Missing reference to race manager during Start!");
        }
        
        public float GetSqrDistanceToNextWaypoint()
        {
            if (NextWaypoint == null)
            {
                DebugPlayful.LogError("ERROR: Next waypoint is null!");
                // A missing next waypoint counts as distance 0, which ranks this racer as the
                // closest.
                return 0.0f;
            }

            // The squared distance is enough for ordering and avoids a square root.
            return (transform.position - NextWaypoint.transform.position).sqrMagnitude;
        }

        /// <summary>
        /// Orders racers with the one furthest ahead first: more laps wins, then a higher waypoint
        /// index, then a shorter distance to the next waypoint. For example, two racers on lap 2 at
        /// index 3 are ranked by distance, so a racer 4 squared units away comes before one 9
        /// squared units away.
        /// </summary>
        public int CompareTo(CarnivalRacer otherRacer)
        {
            if (CurrentLap < otherRacer.CurrentLap) return 1;
            if (CurrentLap > otherRacer.CurrentLap) return -1;

            if (CurrentWaypointIndex < otherRacer.CurrentWaypointIndex) return 1;
            if (CurrentWaypointIndex > otherRacer.CurrentWaypointIndex) return -1;

            // A smaller distance returns -1, ranking the closer racer ahead; the distance is
            // computed twice per check.
            if (GetSqrDistanceToNextWaypoint() < otherRacer.GetSqrDistanceToNextWaypoint()) return -1;
            if (GetSqrDistanceToNextWaypoint() > otherRacer.GetSqrDistanceToNextWaypoint()) return 1;

            return 0;
        }
    }
}
