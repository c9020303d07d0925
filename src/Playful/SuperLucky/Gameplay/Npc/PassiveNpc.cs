/*
 * Reacts to player interaction events. A swipe is accepted and plays an optional animation
 * trigger. When the player touches from above, the NPC sends back a bounce that pushes the player
 * away horizontally and upward. Both handlers are registered on Events in Start, so neither event
 * is handled before Start runs. The animator is looked up once among the children. It may be
 * absent, in which case only the event side runs.
 */
using UnityEngine;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.DialogueSystemV2;

namespace Playful.SuperLucky.Gameplay.Npc
{
    public class PassiveNpc : Element
    {
        [SerializeField] string _animTriggerOnBounce;
        [SerializeField] string _animTriggerOnSwipe;

        [SerializeField] DialogueStackV2 _dialogueStack;

        Animator _animator;

        /// <summary>
        /// The contact normal's dot with world up must reach this value. 0.25 accepts normals
        /// within about 75 degrees of vertical, so side hits are ignored.
        /// </summary>
        const float MinNormalForBounce = 0.25f;

        public string ActorType;

        const float BounceSpeed = 10.0f;
        const Player.PlayerJumpType JumpType = Player.PlayerJumpType.Normal;
        const bool OverrideHorizontalVelocity = true;

        const float BounceCooldown = 0.1f;
        /// <summary>
        /// Starts at 0, so collisions in the first 0.1 seconds of play are ignored by the cooldown
        /// check.
        /// </summary>
        float _lastBounce;

        void Start()
        {
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipe);
            Events.RegisterEventHandler<CollisionInteractionEvent>(OnPlayerCollision);

            _animator = GetComponentInChildren<Animator>();
        }

        void OnSwipe(SwipeInteractionEvent e)
        {
            // Accept runs whether or not an animation trigger is configured.
            e.Accept();
            if (_animator != null && !string.IsNullOrEmpty(_animTriggerOnSwipe))
            {
                _animator.SetTrigger(_animTriggerOnSwipe);
            }
        }

        void OnPlayerCollision(CollisionInteractionEvent e)
        {
            // Cooldown between collisions
            if (Time.time < (_lastBounce + BounceCooldown)) return;
            // Filter out events with the wrong normal
            if (e.Player == null || Vector3.Dot(e.Normal, Vector3.up) < MinNormalForBounce) return;

            _lastBounce = Time.time;

            // Example: with a horizontal offset of (3,0,4), normalizing gives (0.6,0,0.8), y
            // becomes 1, and scaling gives (6,10,8). If the player is directly above, Normalize
            // leaves a zero vector and the bounce is straight up at (0,10,0).
            Vector3 direction = e.Player.Position - transform.position;
            direction.y = 0;
            direction.Normalize();
            direction.y = 1;
            direction *= BounceSpeed;

            e.SendBack(new BounceInteractionEvent(this, direction, OverrideHorizontalVelocity, JumpType));

            if (_animator != null && !string.IsNullOrEmpty(_animTriggerOnBounce))
            {
                _animator.SetTrigger(_animTriggerOnBounce);
            }
        }
    }
}
