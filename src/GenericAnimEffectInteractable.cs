using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

/// <summary>
/// A volume that, while enabled, plays an animator trigger and an effect each time the player
/// enters it.
/// </summary>
public class GenericAnimEffectInteractable : TriggerOnPlayerTrigger
{
    public Animator Animator;
    public string AnimationTrigger = "Action";
    public string Effect;

    protected override void OnPlayerEnter(PlayerController player)
    {
        if (!enabled)
        {
            return;
        }
        if (Animator != null && !string.IsNullOrEmpty(AnimationTrigger))
        {
            Animator.SetTrigger(AnimationTrigger);
        }
        EffectUtil.PlayEffect(this, Effect);
    }
}
