/*
 * Decides from serialized flags whether this NPC can hurt the player and whether a burrow
 * interaction hurts the NPC. Start registers TakeDamage on this object's events and
 * PlayerChangedBurrowState on the player's events. When the player starts or ends a burrow, or
 * when NpcBurrowStateChanged is called, the NPC's CanDamagePlayer is recomputed. Player burrow
 * changes also move this object between the "OnlyCollidesWithBurrow" and "Enemy" layers.
 * TakeDamage sends a one-point burrow damage event on this object's own events.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Burrow
{
    /// <summary>
    /// Logic to determine if npcs or player can damage each other based on burrowing conditions
    /// </summary>
    [RequireComponent(typeof(NPCElement))]
    public class NpcDamageBurrowInteraction : BurrowInteractable
    {
        [Header("Damage Player Conditions"), SerializeField]
        bool _canDamagePlayerWhileNpcBurrowing;
        [SerializeField] bool _canDamagePlayerWhilePlayerBurrowing;
        [SerializeField] bool _canDamagePlayerWhilePlayerNotBurrowing;
        /// <summary>
        /// The two NPC flags and the two player flags form separate pairs, and ShouldDamagePlayer
        /// needs one flag from each pair to match the current state.
        /// </summary>
        [SerializeField] bool _canDamagePlayerWhileNpcNotBurrowing;

        [Header("Damage Npc Conditions"), SerializeField]
        bool _canDamageNpcWhilePlayerBurrowing;
        [SerializeField] bool _canDamageNpcWhilePlayerNotBurrowing;

        NPCElement _npc;

        /// <summary>
        /// Passed in the damage event as the knock-back time before death.
        /// </summary>
        [SerializeField] float _knockBackDurationBeforeDeath = 1.5f;

        void Start()
        {
            // Base setup runs before the handlers are registered.
            base.Start();
            Events.RegisterEventHandler<BurrowInteractionEvent>(TakeDamage);
            // Needs PlayerController.Instance to exist when Start runs. _npc is assigned
            // afterwards, which is why the handler checks it for null.
            PlayerController.Instance.Events.RegisterEventHandler<BurrowStateEvent>(PlayerChangedBurrowState);
            _npc = GetComponent<NPCElement>();
        }

        /// <summary>
        /// Example: with NpcBurrowing and PlayerBurrowing set, a burrowed NPC against a burrowed
        /// player gives true. If the player is not burrowing and PlayerNotBurrowing is clear, it
        /// gives false. With all four flags clear it never allows damage.
        /// </summary>
        public bool ShouldDamagePlayer()
        {
            // Both the NPC's own state and the player's state must allow the damage.
            return ((_canDamagePlayerWhileNpcNotBurrowing && !_npc.IsBurrowing)
                || (_canDamagePlayerWhileNpcBurrowing && _npc.IsBurrowing))
                && ((_canDamagePlayerWhilePlayerBurrowing && PlayerController.Instance.IsBurrowing)
                || (_canDamagePlayerWhilePlayerNotBurrowing && !PlayerController.Instance.IsBurrowing));
        }

        /// <summary>
        /// For the NPC side to call when its own burrow state changes, since only player changes
        /// are listened for here.
        /// </summary>
        public void NpcBurrowStateChanged()
        {
            _npc.CanDamagePlayer = ShouldDamagePlayer();
        }

        void PlayerChangedBurrowState(BurrowStateEvent e)
        {
            if (e.StateEventType == BurrowStateEvent.BurrowStateEventType.BurrowSuccessfullyBegan)
            {
                if (_npc != null)
                {
                    _npc.CanDamagePlayer = ShouldDamagePlayer();
                    // Only hit other enemies with npc's while in burrow
                    gameObject.layer = LayerMask.NameToLayer("OnlyCollidesWithBurrow");
                }
            }
            else if (e.StateEventType == BurrowStateEvent.BurrowStateEventType.BurrowSuccessfullyEnded)
            {
                if (_npc != null)
                {
                    _npc.CanDamagePlayer = ShouldDamagePlayer();
                    // Collide with player again since burrow ended
                    gameObject.layer = LayerMask.NameToLayer("Enemy");
                }
            }
        }

        void TakeDamage(BurrowInteractionEvent e)
        {
            // && binds tighter than ||, so this reads (burrowing or bump-burrowing and the
            // burrowing flag) or (not burrowing and the not-burrowing flag). A bump while
            // IsBurrowing is false can satisfy either clause.
            if ((PlayerController.Instance.IsBurrowing || PlayerController.Instance.IsBurrowBumping) && _canDamageNpcWhilePlayerBurrowing
                || !PlayerController.Instance.IsBurrowing && _canDamageNpcWhilePlayerNotBurrowing)
            {
                // One point of Burrowed damage with no knock-back direction, sent on this object's
                // own events.
                Events.SendEvent(new DamageInteractionEvent(this, DamageType.Burrowed, 1, DeathType.Damage, Vector3.zero, _knockBackDurationBeforeDeath, false, NPCElement.EnemyType.Unknown));
            }
        }
    }
}
