/*
 * Pushes colliding objects off this surface on every collision contact, both entering and staying.
 * Depending on its public settings, it may send a damage event and a bounce event to the other
 * collider, and fire an animator trigger that is limited by a cooldown. The settings filter which
 * contacts count, by player tag and by being above, and shape the bounce between pushing outward
 * and pushing straight up.
 */
namespace Playful.SuperLucky.Gameplay.Obstacles
{
    using System;
using Cinemachine;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Obstacles;
using UnityEngine;
using Playful.SuperLucky.Interactions;
using Playful.Events;

public class DisableStanding : MonoBehaviour
{
    public bool OnlyPlayer = false;
    public bool CauseDamage = false;
    public bool OnlyIfAbove = true;
    public float OnlyIfAboveExtraHeight = 0.5f;
    public bool CauseBounce = true;
    public bool BounceAwayFromCenter = true;
    public float BounceSpeed = 10.0f;

    [Range(0, 1)]
    public float HeightToDirectionRatio = 0.75f;

    public PlayerJumpType JumpType = PlayerJumpType.PlatformBounce;

    // Animation & cooldown
    public bool SendAnim = false;
    public Animator Animator;
    public string AnimatorString;
    public float Cooldown;
    private bool CooldownReady = true;
    private float LastHit;

    private void Start()
    {
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!isActiveAndEnabled)
            return;

        if (OnlyPlayer && !collision.collider.CompareTag("Player"))
        {
            return;
        }

        // Check to see if it's above or beside
        if (OnlyIfAbove)
        {
            // Compares the other collider's transform origin with this object's origin plus the
            // extra height. Equal or lower is rejected.
            if (collision.collider.transform.position.y <= transform.position.y + OnlyIfAboveExtraHeight)
            {
                return;
            }
        }

        // Check for damaging
        if (CauseDamage)
        {
            collision.collider.SendEvent(new DamageInteractionEvent(this));
        }

        // Check for bouncing
        if (CauseBounce)
        {
            Vector3 direction = collision.collider.transform.position - transform.position;

            direction.y = 0;
            direction.Normalize();

            if (!BounceAwayFromCenter)
                direction = Vector3.zero;

            // Example with a ratio of 0.75 and horizontal direction (1,0,0): 0.25*(1,0,0) +
            // (0,0.75,0) normalizes to about (0.32,0.95,0), and at speed 10 gives roughly
            // (3.2,9.5,0). A ratio of 1, or BounceAwayFromCenter off, gives straight up.
            direction = BounceAwayFromCenter ? direction * (1 - HeightToDirectionRatio) : Vector3.zero;
            direction += Vector3.up * (BounceAwayFromCenter ? HeightToDirectionRatio : 1);
            direction.Normalize();

            collision.collider.SendEvent(new BounceInteractionEvent(this, direction*BounceSpeed, true, JumpType, false, -500));
        }

        // Update the animation cooldown
        if (!CooldownReady && Time.time - LastHit > Cooldown)
        {
            CooldownReady = true;
        }

        // Check for sending the animation
        if (SendAnim && CooldownReady)
        {
            // Animator is not null-checked, so SendAnim requires it to be assigned.
            Animator.SetTrigger(AnimatorString);
            LastHit = Time.time;
            CooldownReady = false;
        }
    }

    private void OnCollisionStay(Collision collision)
    {
        // Reusing the enter logic means damage and bounce are sent on every physics step while
        // contact lasts.
        OnCollisionEnter(collision);
    }
}
}
