using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc
{
    /// <summary>
    /// Controller that leads an NPC along a path through its waypoints, point after point, going
    /// round again after the last when Loop is set.
    /// </summary>
    public class NpcSplineWaypointController : NPCControllerElement
    {
        public Transform[] Waypoints = new Transform[0];
        public float Speed = 3f;
        public bool Loop = true;
        public float ArrivalDistance = 0.5f;

        private int _index;

        public override void DoUpdate(float deltaTime)
        {
            if (!enabled || Waypoints == null || _index >= Waypoints.Length || Waypoints[_index] == null)
                return;

            Vector3 offset = Waypoints[_index].position - transform.position;
            offset.y = 0f;
            if (offset.sqrMagnitude < ArrivalDistance * ArrivalDistance)
            {
                _index++;
                if (_index >= Waypoints.Length)
                {
                    if (!Loop)
                    {
                        NPC.SetTargetSpeed(0f);
                        return;
                    }
                    _index = 0;
                }
            }

            NPC.Waypoint = Waypoints[_index].position;
            NPC.SetTargetSpeed(Speed);
            NPC.ApplyMotor(deltaTime);
        }
    }
}
