/*
 * While a burrowing player stays in this trigger, sends the player a BurrowStateEvent on every
 * stay call. The event carries the destination transform, whether to end the burrow on arrival,
 * the shared exit trigger name and an auto-pilot speed. OnTriggerStay hands each collider to the
 * base class's EvaluateTriggerStay, and OnPlayerStay handles the player.
 */
using UnityEngine;
using Playful;
using UnityEngine.Events;
using Playful.Unity.Debug;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.EditorHelpers;

namespace Playful.SuperLucky.Gameplay.Player
{
    /// <summary>
    /// When player enters a burrow with this component it will follow the specficied destination gameobject
    /// </summary>
    public class SetBurrowDestinationOnTrigger : TriggerOnPlayerTrigger
    {
        [SerializeField] Transform _destination;
        [SerializeField] bool _endBurrowOnCompletion = false;
        [Header("Shared Trigger")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] string _exitTrigger;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)] string _enterTrigger;
        /// <summary>
        /// Speed value passed in the burrow event.
        /// </summary>
        [SerializeField] float _autoPilotSpeed = 12f;

        void OnTriggerStay(Collider other)
        {
            EvaluateTriggerStay(other);

        }
        protected override void OnPlayerStay(PlayerController player)
        {
            // A player who is not burrowing passes through without effect.
            if (player.IsBurrowing)
            {
                // A new event is built and sent on every stay call, not only on entry. The false,
                // true and 0 arguments are fixed for every event.
                var burrowStateEvent = new BurrowStateEvent(this,
                    _destination,
                    _endBurrowOnCompletion,
                    _exitTrigger,
                    false,
                    true,
                    0,
                    _autoPilotSpeed);
                player.Events.SendEvent(burrowStateEvent);
            }
        }
    }
}
