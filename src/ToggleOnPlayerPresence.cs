/*
 * Shows or hides ToActivate while the player is inside the trigger, and ActiveWhilePlayerIsHere
 * chooses which state means present.
 */
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

public class ToggleOnPlayerPresence : TriggerOnPlayerTrigger
{
    public GameObject ToActivate;

    public float Delay;
    public bool ActiveWhilePlayerIsHere = true;

    private void Start()
    {
        if (ToActivate == null)
        {
            return;
        }

        // Forces the absent state at start.
        if (ToActivate.activeSelf == ActiveWhilePlayerIsHere)
        {
            ToActivate.SetActive(!ActiveWhilePlayerIsHere);
        }
    }

    private void TriggerOn()
    {
        if (ToActivate != null)
        {
            ToActivate.SetActive(ActiveWhilePlayerIsHere);
        }
    }

    protected override void OnPlayerEnter(PlayerController player)
    {
        // Entering applies the present state, after Delay seconds when Delay is positive; leaving
        // restores the absent state at once.
        if (Delay > 0)
        {
            HelperFunctions.DelayAction(this, TriggerOn, Delay);
        }
        else
        {
            TriggerOn();
        }
    }

    protected override void OnPlayerExit(PlayerController player)
    {
        if (ToActivate != null)
        {
            ToActivate.SetActive(!ActiveWhilePlayerIsHere);
        }
    }
}
