using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Burrow
{
    /// <summary>
    /// Calls a world pickup or a trinket's pickup function when an npc is burrowed. Also will give the player a temporary burrow speed boost
    /// </summary>
    public class CollectPickupOnBurrowInteraction : BurrowInteractable
    {
        public bool BurrowExclusivePickup;

        [SerializeField] bool _hasBurrowSpeedBoost;
        [SerializeField] float _amountToModifySpeed;
        [SerializeField] float _durationToModifySpeed;

        [SerializeField] Trinket _trinket;
        [SerializeField] WorldPickup _worldPickup;
        bool _pickedUp;

        void Start()
        {
            bool success = true;

            // Inspector references take priority. Children are searched only when neither is set,
            // and a child trinket is preferred over a world pickup.
            if (_trinket == null && _worldPickup == null)
            {
                _trinket = GetComponentInChildren<Trinket>();

                if (_trinket == null)
                {
                    _worldPickup = GetComponentInChildren<WorldPickup>();
                }

                if (_trinket == null && _worldPickup == null)
                {
                    success = false;
                    DebugPlayful.LogError("No Pickup for Burrow to collect");
                }
            }

            // With no pickup found, no handler is registered, so burrowing here does nothing.
            if (success)
            {
                Events.RegisterEventHandler<BurrowInteractionEvent>(PickUp);
            }
        }

        void PickUp(BurrowInteractionEvent e)
        {
            // Guards against repeated interaction events, so collection and the speed boost each
            // happen at most once.
            if (_pickedUp)
            {
                return;
            }

            _pickedUp = true;

            // Collect a Trinket
            if (_trinket != null)
            {
                _trinket.TriggerCollect();
            }
            // Collect a Pickup
            else if (_worldPickup != null)
            {
                _worldPickup.DoPickup(e.Player, false);
            }

            // Temporary boost for player who collected pickup if this gets toggled on
            if (_hasBurrowSpeedBoost)
            {
                // The boost is always sent to the singleton player instance, even though the event
                // carries its own player.
                BurrowStateEvent newBurrowSpeedAmount = new BurrowStateEvent(this, _amountToModifySpeed, _durationToModifySpeed);
                PlayerController.Instance.Events.SendEvent(newBurrowSpeedAmount);
            }
        }
    }
}
