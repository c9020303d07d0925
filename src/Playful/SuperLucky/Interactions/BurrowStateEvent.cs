/*
 * Tells the burrow system what to do. StateEventType marks which fields matter, and each
 * constructor sets the type that matches the data it fills. Point and normal make a Collision
 * event, a destination makes a Destination event, the bool makes ToggleBurrow, two floats make
 * Speed, and the last constructor takes any type with no data.
 */
using UnityEngine;

namespace Playful.SuperLucky.Interactions
{
    public class BurrowStateEvent : InteractionEvent
    {
        public enum BurrowStateEventType
        {
            Collision,
            ToggleBurrow,
            BeginBurrow,
            EndBurrow,
            BurrowSuccessfullyBegan,
            BurrowSuccessfullyEnded,
            Speed,
            Destination,
        }

        /// <summary>
        /// Fields that the matching constructor does not set keep their defaults (zero, null,
        /// false), except ShouldExitBurrow, which starts true.
        /// </summary>
        public BurrowStateEventType StateEventType;
        public Vector3 Point;
        public Vector3 Normal;
        public bool IsBurrowMound;
        public bool ShouldExitBurrow = true;
        /// <summary>
        /// Filled only by the Speed constructor; the duration is stored as given.
        /// </summary>
        public float BurrowSpeedOverride;
        public float BurrowSpeedOverrideDuration;
        public Transform Destination;
        public bool EndBurrowOnCompletion;
        public string ExitTrigger;
        public bool AutoPilot;
        public float AutoPilotSpeed;
        public float AutoPilotDuration;

        public BurrowStateEvent(Component sourceComponent, Vector3 point, Vector3 normal) : base(sourceComponent)
        {
            Point = point;
            Normal = normal;

            StateEventType = BurrowStateEventType.Collision;
        }

        /// <summary>
        /// autoPilotSpeed defaults to -1 and autoPilotDuration to 0; both are stored unchanged for
        /// the handler to read.
        /// </summary>
        public BurrowStateEvent(Component sourceComponent, Transform burrowDestination, bool endBurrowOnCompletion, string exitTrigger, bool allowPlayerInputToInterrupt = false, bool autoPilot = true, float autoPilotDuration = 0, float autoPilotSpeed = -1) : base(sourceComponent)
        {
            Destination = burrowDestination;
            StateEventType = BurrowStateEventType.Destination;
            EndBurrowOnCompletion = endBurrowOnCompletion;
            ExitTrigger = exitTrigger;

            AutoPilotSpeed = autoPilotSpeed;
            AutoPilot = autoPilot;
            AutoPilotDuration = autoPilotDuration;
        }

        public BurrowStateEvent(Component sourceComponent, bool isBurrowMound) : base(sourceComponent)
        {
            IsBurrowMound = isBurrowMound;
            StateEventType = BurrowStateEventType.ToggleBurrow;
        }

        public BurrowStateEvent(Component sourceComponent, float burrowSpeedOverride, float burrowSpeedOverrideDuration) : base(sourceComponent)
        {
            BurrowSpeedOverride = burrowSpeedOverride;
            BurrowSpeedOverrideDuration = burrowSpeedOverrideDuration;

            StateEventType = BurrowStateEventType.Speed;
        }

        /// <summary>
        /// Carries only a type, for signals such as BeginBurrow or EndBurrow that need no data.
        /// </summary>
        public BurrowStateEvent(Component sourceComponent, BurrowStateEventType burrowStateEventType) : base(sourceComponent)
        {
            StateEventType = burrowStateEventType;
        }
    }
}
