using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;
using static Playful.SuperLucky.Interactions.SwipeInteractionEvent;

/// <summary>
/// Causes the NPC to wobble when the player tail swipes it
/// </summary>
public class NPCWobbleOnTailSwipe : NPCModifier
{
    void OnTailSwipe(SwipeInteractionEvent e)
    {
        // Accepts every swipe and has no cooldown, so each swipe retriggers the wobble.
        e.Accept();
        NPC.Visual.TriggerWobble();
    }

    void Start()
    {
        Events.RegisterEventHandler<SwipeInteractionEvent>(OnTailSwipe);
    }
}
