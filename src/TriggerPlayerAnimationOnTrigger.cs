/*
 * Sets a named animation trigger on the player's visual controller on each gated player enter,
 * whether it comes from a physics trigger or an event. An empty name or a missing controller does
 * nothing.
 */
using Playful.SuperLucky.Gameplay.Player;

public class TriggerPlayerAnimationOnTrigger : TriggerOnPlayerTrigger {

    #region PUBLIC VARIABLES

    public string AnimTrigger;

    #endregion

    #region PUBLIC API

    protected override void OnPlayerEnter(PlayerController player) {

        if(string.IsNullOrEmpty(AnimTrigger)) {
            return;
        }

        var visual = player.VisualController;

        if(visual == null) {
            return;
        }

        visual.SetAnimTrigger(AnimTrigger);

    }

    #endregion
}
