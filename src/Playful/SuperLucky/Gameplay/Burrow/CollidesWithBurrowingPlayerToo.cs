using UnityEngine;
using UnityEngine.Events;
using Playful.Unity.Debug;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Motors.Player;

namespace Playful.SuperLucky.Gameplay.Burrow
{
    /// <summary>
    /// When this component exists on a gameobject that isn't on the burrow layer, and the player goes into a burrow, this script will set the layer of the gameobject to burrow, until the
    /// player leaves the burrow.
    /// </summary>
    public class CollidesWithBurrowingPlayerToo : Element
    {
        private void Start()
        {
            PlayerController.Instance.Events.RegisterEventHandler<BurrowStateEvent>(OnPlayerBurrowStateEvent);

            // Starts on the layer that matches the player's current state, in case the player is
            // already burrowing when this spawns.
            if (PlayerController.Instance.IsBurrowing)
            {
                gameObject.layer = LayerMask.NameToLayer(PlayerBurrowMotor.BurrowCollisionLayer);
            }
            else
            {
                gameObject.layer = LayerMask.NameToLayer(PlayerBurrowMotor.NonBurrowCollisionLayer);
            }
        }

        void OnPlayerBurrowStateEvent(BurrowStateEvent e)
        {
            if (e.StateEventType == BurrowStateEvent.BurrowStateEventType.BurrowSuccessfullyBegan)
            {
                gameObject.layer = LayerMask.NameToLayer(PlayerBurrowMotor.BurrowCollisionLayer);
                OnPlayerBurrow();
            }
            else if (e.StateEventType == BurrowStateEvent.BurrowStateEventType.BurrowSuccessfullyEnded)
            {
                gameObject.layer = LayerMask.NameToLayer(PlayerBurrowMotor.NonBurrowCollisionLayer);
                OnPlayerUnburrow();
            }
        }

        /// <summary>
        /// Hooks for subclasses, called after the layer has already been switched.
        /// </summary>
        protected virtual void OnPlayerBurrow()
        {

        }

        protected virtual void OnPlayerUnburrow()
        {

        }

        private void OnDestroy()
        {
            // During teardown the player singleton may already be gone, so the handler is removed
            // only while it still exists.
            if (this != null && PlayerController.Instance != null)
            {
                PlayerController.Instance.Events.RemoveEventHandler<BurrowStateEvent>(OnPlayerBurrowStateEvent);
            }
        }
    }
}
