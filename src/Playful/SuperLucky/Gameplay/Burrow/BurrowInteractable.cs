/*
 * Turns burrowing player contact into BurrowInteractionEvent messages, sent through the inherited
 * Events channel, so other components on the object can react. Five routes can raise one: a
 * collision interaction (a dive), a BeginBurrow state event (a bump), an exit-burrow jump (a
 * bump), and the base class's player trigger enter, stay and exit callbacks. Serialized flags, or
 * InitializeStimuli, decide which routes are live. Every route reads and writes one shared
 * timestamp, so any successful interaction blocks all routes until the cooldown passes. Start
 * registers the three event handlers and caches the NPC component.
 */
using System;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Records;
using Playful.Unity.Utility;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Burrow
{
    public class BurrowInteractable : TriggerOnPlayerTrigger
    {
        /// <summary>
        /// Enables dive interactions in ShouldDiveInteract and is also exposed through
        /// HandlesBurrowDiveEnd.
        /// </summary>
        [SerializeField] private bool _interactOnBurrowDive;

        /// <summary>
        /// When false, a collision during a burrow dive ends the dive with a bounce in
        /// TryBurrowDiveInteract, unless this object has an NPCElement or its root record's type ID
        /// is "wooden_crate".
        /// </summary>
        [SerializeField] private bool _continueDiveOnInteract;

        /// <summary>
        /// Chooses the bounce direction: straight up when true, otherwise the reverse of the
        /// player's velocity.
        /// </summary>
        [SerializeField] private bool _endDiveWithVerticalBounce;

        [SerializeField] private bool _interactOnBurrowBumpCollision;

        [SerializeField] private bool _interactOnBurrowExitJump;

        [SerializeField] private bool _interactOnPlayerEnter;

        [SerializeField] private bool _interactOnPlayerStay;

        [SerializeField] private bool _interactOnPlayerExit;

        [SerializeField] private float _cooldown;

        /// <summary>
        /// Copied into each BeginBurrow event this component accepts, so the sender learns whether
        /// the player should leave the burrow.
        /// </summary>
        [SerializeField] private bool _forceBurrowExit;

        /// <summary>
        /// Time.time of the last interaction. Zero means none has happened yet, and
        /// IsOffInteractCooldown treats that as ready.
        /// </summary>
        private float _lastInteractTime;
        
        private NPCElement _myNPC;

        public bool HandlesBurrowDiveEnd => _interactOnBurrowDive;

        protected void Start()
        {
            Events.RegisterEventHandler<BurrowStateEvent>(OnBurrowStateEvent);
            Events.RegisterEventHandler<CollisionInteractionEvent>(OnCollisionInteractionEvent);
            Events.RegisterEventHandler<ExitBurrowInteractionEvent>(OnBurrowExitInteration);
            _myNPC = GetComponent<NPCElement>();
        }

        /// <summary>
        /// Sets the stimulus flags from code. _endDiveWithVerticalBounce is not a parameter, so it
        /// keeps its serialized value.
        /// </summary>
        public void InitializeStimuli(bool onDive, bool continueDiveOnInteract, bool onBump, bool onExitJump, bool onPlayerTriggerEnter, bool onPlayerTriggerStay, bool onPlayerTriggerExit, float cooldown, bool forceBurrowExit = true)
        {
            _interactOnBurrowDive = onDive;
            _continueDiveOnInteract = continueDiveOnInteract;
            _interactOnBurrowBumpCollision = onBump;
            _interactOnBurrowExitJump = onExitJump;
            _interactOnPlayerEnter = onPlayerTriggerEnter;
            _interactOnPlayerStay = onPlayerTriggerStay;
            _interactOnPlayerExit = onPlayerTriggerExit;
            _cooldown = cooldown;
            _forceBurrowExit = forceBurrowExit;
        }

        private void OnCollisionInteractionEvent(CollisionInteractionEvent e)
        {
            // A collision interaction is handled as a dive attempt by the player carried in the
            // event.
            TryBurrowDiveInteract(e.Player);
        }

        public void TryBurrowDiveInteract(PlayerController player)
        {
            if (player == null)
            {
                return;
            }

            // While on cooldown the method returns here, so the dive-ending bounce below is
            // skipped as well.
            if (!IsOffInteractCooldown())
            {
                return;
            }

            // Only a diving player, with dive interaction enabled, raises a Dive event and
            // restarts the cooldown. The bounce check below runs whether or not this branch ran.
            if (ShouldDiveInteract(player))
            {
	            _lastInteractTime = Time.time;
                Events.SendEvent(new BurrowInteractionEvent(this, BurrowInteractionType.Dive));
            }

            // Walks up the transform hierarchy to find the record root whose type ID is compared
            // below.
            var rootRecord = HelperFunctions.FindFirstComponentsUpwards<RecordRootComponent>(transform);

            if (!_continueDiveOnInteract)
            {
                //this might lead to issues with burrow diving if the wooden crate is a dummy NPC
                if (player.IsBurrowDiving && _myNPC == null)
                {
	                if (rootRecord == null || string.Compare(rootRecord.ObjectTypeID, "wooden_crate", StringComparison.OrdinalIgnoreCase) != 0)
	                {
		                // Example: a velocity of (0,-4,3) normalizes to (0,-0.8,0.6), so the
		                // player bounces along (0,0.8,-0.6).
		                var bounceDirection = _endDiveWithVerticalBounce ? Vector3.up : -1 * player.Velocity.normalized;
		                player.BurrowDiveBounce(bounceDirection);
	                }
                }
            }
        }

        protected virtual void OnBurrowStateEvent(BurrowStateEvent e)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // late events are ignored here.
            if (this == null || PlayerController.Instance == null)
            {
                return;
            }

            if (_interactOnBurrowBumpCollision && e.StateEventType == BurrowStateEvent.BurrowStateEventType.BeginBurrow)
            {
                if (!IsOffInteractCooldown())
                {
                    return;
                }

                _lastInteractTime = Time.time;
                // The exit choice is written onto the event before it is accepted, and the Bump
                // event names the state event's source component rather than this one.
                e.ShouldExitBurrow = _forceBurrowExit;
                e.Accept();
                Events.SendEvent(new BurrowInteractionEvent(e.SourceComponent, BurrowInteractionType.Bump));
            }
        }

        private void OnBurrowExitInteration(ExitBurrowInteractionEvent exitEvent)
        {
            if (!_interactOnBurrowExitJump)
            {
                return;
            }

            if (!IsOffInteractCooldown())
            {
                return;
            }

            _lastInteractTime = Time.time;
            Events.SendEvent(new BurrowInteractionEvent(exitEvent.SourceComponent, BurrowInteractionType.Bump));
        }

        private bool IsOffInteractCooldown()
        {
            // Example with a cooldown of 2: after an interaction at 10, the check passes at 12.5
            // (12 < 12.5) but not at exactly 12, because the comparison is strict.
            var hasCooldownExpired = MathUtility.IsZero(_lastInteractTime) || _lastInteractTime + _cooldown < Time.time;
            if (!hasCooldownExpired)
            {
                return false;
            }

            return true;
        }

        protected override void OnPlayerEnter(PlayerController player)
        {
            if (!IsOffInteractCooldown())
            {
                return;
            }
            
            if (!_interactOnPlayerEnter)
            {
                return;
            }

            // The player counts as interacting when already burrowing, or when diving with dive
            // interactions enabled. The event type follows WasBurrowDiving, not the current dive
            // state.
            var playerIsInteracting = player.IsBurrowing || ShouldDiveInteract(player);
            if (!playerIsInteracting)
            {
                return;
            }

            _lastInteractTime = Time.time;
            Events.SendEvent(new BurrowInteractionEvent(player, player.WasBurrowDiving ? BurrowInteractionType.Dive : BurrowInteractionType.Continue));
        }

        protected bool ShouldDiveInteract(PlayerController player)
        {
            var diveInteraction = player != null && player.IsBurrowDiving && _interactOnBurrowDive;

            if (diveInteraction)
            {
                return true;
            }

            return false;
        }

        protected override void OnPlayerExit(PlayerController player)
        {
            if (!IsOffInteractCooldown())
            {
                return;
            }
            
            if (!_interactOnPlayerExit)
            {
                return;
            }

            // Uses the same checks and event as OnPlayerEnter, gated by the exit flag instead.
            var playerIsInteracting = player.IsBurrowing || ShouldDiveInteract(player);
            if (!playerIsInteracting)
            {
                return;
            }

            _lastInteractTime = Time.time;
            Events.SendEvent(new BurrowInteractionEvent(player, player.WasBurrowDiving ? BurrowInteractionType.Dive : BurrowInteractionType.Continue));
        }

        protected override void OnPlayerStay(PlayerController player)
        {
            if (!IsOffInteractCooldown())
            {
                return;
            }
            
            if (!_interactOnPlayerStay)
            {
                return;
            }

            // Uses the same checks and event as OnPlayerEnter, gated by the stay flag. Because it
            // can fire on every stay callback, the cooldown is what spaces these events out.
            var playerIsInteracting = player.IsBurrowing || ShouldDiveInteract(player);
            if (!playerIsInteracting)
            {
                return;
            }

            _lastInteractTime = Time.time;
            Events.SendEvent(new BurrowInteractionEvent(player, player.WasBurrowDiving ? BurrowInteractionType.Dive : BurrowInteractionType.Continue));
        }
    }
}
