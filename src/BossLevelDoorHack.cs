/*
 * Slides a pair of doors apart on an "Open" event and back to their start positions on "Close",
 * toggling a collider that blocks the player. Start must run first, because it registers both
 * handlers and records the initial door positions that every tween is measured from. Each open or
 * close first kills any running door tweens, so the two moves never fight over the same transform.
 */
using Playful.Events;
using UnityEngine;

public class BossLevelDoorHack : MonoBehaviour
{
    [SerializeField]
    private float _openDuration = 2;

    [SerializeField]
    private float _closeDuration = 1;

    [SerializeField]
    private float _openDistance = 16;

    [SerializeField]
    private Collider _playerBlockCollider;

    [SerializeField]
    private Transform _doorLeft, _doorRight;

    private Vector3 _initialLeft, _initialRight;
    private AbstractGoTween _doorLeftTween, _doorRightTween;

    private void KillTweens()
    {
        if (_doorLeftTween != null)
        {
            Go.removeTween(_doorLeftTween);
            _doorLeftTween = null;
        }

        if (_doorRightTween != null)
        {
            Go.removeTween(_doorRightTween);
            _doorRightTween = null;
        }
    }

    private void OnOpenTrigger()
    {
        _playerBlockCollider.enabled = false;

        KillTweens();

        // The left door moves against transform.right and the right door along it, each by
        // _openDistance; with 16, the doors end up 32 units further apart than they started.
        Vector3 destination = _initialLeft + transform.right * -_openDistance;

        _doorLeftTween = Go.to(_doorLeft, _openDuration, new GoTweenConfig().position(destination, false));
        _doorRightTween = Go.to(_doorRight, _openDuration, new GoTweenConfig().position(_initialRight + transform.right * _openDistance, false));

    }

    private void OnCloseTrigger()
    {
        _playerBlockCollider.enabled = true;

        KillTweens();

        _doorLeftTween = Go.to(_doorLeft, _closeDuration, new GoTweenConfig().position(_initialLeft, false));
        _doorRightTween = Go.to(_doorRight, _closeDuration, new GoTweenConfig().position(_initialRight, false));
    }
    #region monobehaviour
    void Start()
    {
        this.RegisterEventHandler("Open", OnOpenTrigger);
        this.RegisterEventHandler("Close", OnCloseTrigger);

        _initialLeft = _doorLeft.position;
        _initialRight = _doorRight.position;
        _playerBlockCollider.enabled = true;
    }
    #endregion
}
