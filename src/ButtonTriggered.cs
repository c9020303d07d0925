/*
 * A pressable button. When the player collides with it, it tweens ToMove down by PressAmount, and
 * when the tween reaches the bottom it sends SharedTriggerName, calls Notify and plays
 * TriggerEffect. A button that does not remain pressed springs back after a short delay and can
 * fire again after RetriggerDelay; one that remains pressed stays down and never fires again.
 */
using Playful.Unity.Events;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;
using Playful.SuperLucky.EditorHelpers;

public class ButtonTriggered : TriggerOnPlayerCollision
{
    #region public
    public System.Action Notify;

    [SharedTrigger(VisualLinkType.Trigger, true)]
    public string SharedTriggerName;
    public bool RemainsPressed;

    public float RetriggerDelay = 1;
    public float PressAmount = 0.25f;
    public string TriggerEffect;

    public Transform ToMove;
    #endregion

    #region private
    Vector3 _downPos, _upPos;
    float _retriggerTime = 0;
    #endregion

    #region monobehaviour
    void Start()
    {
        _retriggerTime = 0;

        // The press targets come from this object's position, even when ToMove is assigned to a
        // different transform.
        _downPos = new Vector3(transform.position.x, transform.position.y - PressAmount, transform.position.z);
        _upPos = transform.position;

        if (ToMove == null)
        {
            ToMove = transform;
        }
    }

    void OnTweenComplete(AbstractGoTween tween)
    {
        SharedTrigger.Send(this, SharedTriggerName, gameObject);

        if (Notify != null)
            Notify();

        EffectUtil.PlayEffect(this, TriggerEffect);
    }

    protected override void OnPlayerEnter(PlayerController player)
    {
        if (Time.time < _retriggerTime)
            return;

        if (RemainsPressed)
        {
            // float.MaxValue makes the Time.time check above always return early, so the button is
            // locked down for good.
            _retriggerTime = float.MaxValue;
        }
        else
        {
            _retriggerTime = Time.time + RetriggerDelay;
        }

        var goTween = new GoTween(ToMove, 0.15f, new GoTweenConfig()
                .position( _downPos )
                    .setEaseType( GoEaseType.BounceOut ).onComplete(OnTweenComplete));
        var tweenChain = new GoTweenChain();
        tweenChain.autoRemoveOnComplete = true;
        tweenChain.append(goTween);

        if (!RemainsPressed)
        {
            var goTweenBack = new GoTween(ToMove, 0.15f, new GoTweenConfig()
                .position(_upPos));

            // Holds the pressed pose for 0.35 seconds before the 0.15 second return, so a full
            // press cycle takes about 0.65 seconds.
            tweenChain.appendDelay(0.35f).append(goTweenBack);
        }

        tweenChain.playForward();
    }

    protected virtual void OnDrawGizmos()
    {
        VisualLinkManager.DrawOutputTrigger(SharedTriggerName, this);
    }
    #endregion
}
