/*
 * Warps the player to a target transform when they collide with this object's collider, optionally
 * only while stomping. Start registers a PlayerCollisionEvent handler that calls WarpPlayer, which
 * starts the PerformWarp coroutine only when a target is set. PerformWarp first disables the
 * colliders of this object and the target. Unless warping instantly, it then fades out, tweens the
 * player onto the block, pulses the block's scale and waits. It then warps and launches the
 * player, releases the fade, pulses the target and re-enables the colliders after a final delay.
 */
using System.Collections;
using Playful.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using UnityEngine;

/// <summary>
/// A zone on the bottom of a level that warps the player to a location.
/// </summary>
public class TeleportBlock : MonoBehaviour
{
    [SerializeField]
    private Transform _target;

    /// <summary>
    /// When true, a collision only warps the player if their attack controller reports a stomp in
    /// progress.
    /// </summary>
    [SerializeField]
    private bool _requiresPounce;

    /// <summary>
    /// Skips the fade, both tweens and _warpDelay, so only the launch and _warpEndDelay remain.
    /// </summary>
    [SerializeField]
    private bool _instantlyWarp;

    [SerializeField]
    private float _warpDelay = 1.0f;

    [SerializeField]
    private float _warpEndDelay = 0.75f;

    [SerializeField]
    private float _playerTweenDuration = 0.25f;

    [SerializeField]
    private float _tweenScale = 1.25f;

    [SerializeField]
    private float _tweenScaleDuration = 0.25f;

    /// <summary>
    /// Launches along the target's forward axis when true, and straight up when false.
    /// </summary>
    [SerializeField]
    private bool _launchPlayerForward = true;

    private void Start()
    {
        this.RegisterEventHandler<PlayerCollisionEvent>(e =>
        {
            if (e.Other == GetComponent<Collider>())
            {
                if (!_requiresPounce ||
                    e.Controller.AttackController.IsStomping)
                {
                    WarpPlayer(e.Controller);
                }
            }
        }, true);
    }

    private void ToggleColliders(bool state)
    {
        if (GetComponent<Collider>() != null)
        {
            GetComponent<Collider>().enabled = state;
        }

        if (_target != null &&
            _target.GetComponent<Collider>() != null)
        {
            _target.GetComponent<Collider>().enabled = state;
        }
    }

    private IEnumerator PerformWarp(PlayerController player)
    {
        // Turning both colliders off stops a second collision from starting another warp while
        // this coroutine runs; they come back after _warpEndDelay.
        ToggleColliders(false);

        if (player.AttackController.IsStomping)
        {
            player.EndStomp();
        }

        Vector3[] scalePath = null;

        if (!_instantlyWarp)
        {
            yield return GlobalFadeController.RequestFadeOut(this);

            // One pulse goes from scale 1 to _tweenScale (1.25 by default) and back to 1, and the
            // same path is reused for the target below.
            scalePath = new Vector3[]
            {
                Vector3.one, Vector3.one * _tweenScale, Vector3.one
            };

            // Movement stays off through _warpDelay so player input does not fight the position
            // tween.
            player.MovementEnabled = false;

            // Tween player to this teleporting block's position.
            Go.to(
                player.transform,
                _playerTweenDuration,
                new GoTweenConfig().position(transform.position, false).setEaseType(GoEaseType.SineIn));

            // Make the platform do some 'BUP BUP BUP!'.
            Go.to(
                transform,
                _tweenScaleDuration,
                new GoTweenConfig().scalePath(new GoSpline(scalePath, false), false));

            yield return new WaitForSeconds(_warpDelay);

            player.MovementEnabled = true;
        }

        // Move the player to the target position.
        player.Warp(
            _target.transform.position,
            true,
            false);

        // Make the player jump in a specified direction.
        player.ForceJump(_launchPlayerForward ? _target.transform.forward : Vector3.up);

        GlobalFadeController.ReleaseFadeOutFireAndForget(this);

        if (!_instantlyWarp)
        {
            // Scale the target in.
            Go.to(
                _target,
                _tweenScaleDuration,
                new GoTweenConfig().scalePath(new GoSpline(scalePath, false), false));
        }

        yield return new WaitForSeconds(_warpEndDelay);

        ToggleColliders(true);
    }

    private void WarpPlayer(PlayerController player)
    {
        if (_target != null)
        {
            StartCoroutine(PerformWarp(player));
        }
    }

    private void OnDrawGizmos()
    {
        if (_target != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(transform.position, _target.transform.position);

            Gizmos.color = Color.red;
            Gizmos.DrawRay(_target.transform.position, _target.transform.forward * 2);
        }
    }
}
