/*
 * Lets a component take over the player controller by registering itself as a control override. It
 * also offers helpers that freeze the player in place, restore it, and test for any progress
 * button press. Releasing control also discards pending action input, so taking and releasing
 * control is not a plain toggle.
 */
using UnityEngine;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Input;

public class PlayerControlOverride : Element
{
    /// <summary>
    /// Reads false whenever no player exists, and assigning it calls TakeControl or ReleaseControl.
    /// </summary>
    public bool IsControllingPlayer
    {
        get
        {
            return PlayerController.Instance != null && PlayerController.Instance.IsControlledBy(this);
        }

        set
        {
            if (value)
                TakeControl();
            else
                ReleaseControl();
        }
    }

    /// <summary>
    /// Empty hook that derived overrides can replace.
    /// </summary>
    public virtual void OnDamageInteraction(DamageInteractionEvent e)
    {

    }

    public void TakeControl()
    {
        if (PlayerController.Instance != null)
            PlayerController.Instance.AddControlOverride(this);
    }

    public void ReleaseControl()
    {
        if (PlayerController.Instance != null)
        {
            PlayerController.Instance.RemoveControlOverride(this);
            // Pending action presses are consumed at release time, after the override has been
            // removed.
            PlayerController.Instance.Input.ConsumeAllActionInput();
        }
    }

    public void LockPlayerMovement()
    {
        // Unlike TakeControl, this assumes PlayerController.Instance exists.
        PlayerController player = PlayerController.Instance;

        player.VisualController.UseExternalLookDirection = true;
        player.Frozen = true;
        TakeControl();

        // External look direction is switched on first and then pinned to the current facing, and
        // the state is forced to Default with no jump.
        player.VisualController.SetLookDirection(player.transform.forward);
        player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
    }

    public void UnlockPlayerMovement()
    {
        PlayerController player = PlayerController.Instance;

        player.Frozen = false;
        player.VisualController.UseExternalLookDirection = false;
        // Reverses LockPlayerMovement, and ReleaseControl also consumes any pending action input.
        ReleaseControl();

        player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
    }

    public bool IsProgressKeyDown()
    {
        // True on any frame in which one of these menu, action or UI presses happened.
        return GlobalInputManager.StartButton.WasPressed ||
            GlobalInputManager.Menu.WasPressed ||
            GlobalInputManager.Action2.WasPressed ||
            GlobalInputManager.Action3.WasPressed ||
            GlobalInputManager.Action4.WasPressed ||
            GlobalInputManager.IsProgressKeyDown ||
            UIInputManager.WasAnyButtonPressed;
    }
}
