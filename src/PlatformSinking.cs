/*
 * Sinks a platform when the player touches it, then optionally brings it back, using a chain of
 * position tweens. A player collision starts the chain only if no chain is running and the
 * platform is not paused. The chain runs: delay, sink by _movement, then optionally delay and rise
 * back to the Start position. Completion clears the trigger so the next touch can repeat it.
 */
using UnityEngine;
using LT;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Events;

/// <summary>
/// A platform object which slowly sinks over time
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PlatformSinking : Platform
{
    //wait between triggering sink and sinking down 
    [SerializeField]
    private float _sinkDelay = 2;

    [SerializeField]
    private float _sinkDuration = 2.0f;

    [SerializeField]
    private float _riseDuration = 1.0f;

    [SerializeField]
    private Vector3 _movement = new Vector3(0f, -5.0f, 0.0f);

    [SerializeField]
    private float _delayBeforeRising = 5;

    [SerializeField]
    private bool _canRiseAgain = true;

    private bool _triggered;

    private Vector3 _initialPos;
    private AbstractGoTween _tween;

    /// <summary>
    /// Keeps the running tween in step with the platform's pause state.
    /// </summary>
    protected override void OnPauseChange(bool state)
    {
        base.OnPauseChange(state);
        if (_tween != null)
        {
            if (state)
            {
                _tween.pause();
            }
            else
            {
                _tween.play();
            }
        }

    }

    protected override void Start()
    {
        base.Start();
        _initialPos = this.transform.position;
        this.RegisterEventHandler<Playful.SuperLucky.Gameplay.Player.PlayerCollisionEvent>(this.OnPlayerHit, true);
    }

    private void OnPlayerHit(PlayerCollisionEvent collision)
    {
        if (!_triggered && !this.Paused)
        {
            _triggered = true;

            GoTweenChain chain = new GoTweenChain();
            GoTweenConfig conf;

            // The sink target is measured from the current position. With rising turned off, each
            // new touch sinks another 5 units by default.
            conf = new GoTweenConfig().position(this.transform.position + _movement);
            chain.appendDelay(_sinkDelay);
            chain.append(new GoTween(this.transform, _sinkDuration, conf));

            if (_canRiseAgain)
            {
                // The rise goes back to the position saved at Start, not to where the sink began.
                conf = new GoTweenConfig().position(_initialPos);
                chain.appendDelay(_delayBeforeRising);
                chain.append(new GoTween(this.transform, _riseDuration, conf));
            }

            // Retrigger the sinking when the tween completes
            chain.setOnCompleteHandler((tween) =>
            {
                _triggered = false;
                _tween = null;
            });
            chain.play();
            _tween = chain;
        }
    }
}
