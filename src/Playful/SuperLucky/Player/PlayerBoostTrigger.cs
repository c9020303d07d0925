/*
 * Grants a boost once when the player enters: it sends PlayerBoostEvent on that player's event
 * node, plays the collect effect and destroys itself. The flag blocks repeat entries until the
 * deferred Destroy takes effect.
 */
namespace Playful.SuperLucky.Player
{
    using Gameplay.Player;
    using UnityEngine;

    public class PlayerBoostTrigger : TriggerOnPlayerTrigger
    {
        public string CollectEffect;

        private bool _hasAppliedBoost;

        protected override void OnPlayerEnter(PlayerController player)
        {
            if(_hasAppliedBoost)
            {
                return;
            }

            _hasAppliedBoost = true;

            // Trigger events based on this boost pickup
            player.Events.SendEvent(new PlayerBoostEvent());

            EffectUtil.PlayEffect(this, CollectEffect, false, false);

            Destroy(gameObject);
        }
    }
}
