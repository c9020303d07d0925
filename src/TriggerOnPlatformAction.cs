/*
 * Defines an event that carries a platform action type, and a component that calls OnActionTrigger
 * when a matching event arrives, optionally for a limited number of firings.
 */
using Playful.SuperLucky.Gameplay.Platforms;

using UnityEngine;

public class PlatformActionEvent {

    public PlatformActionEvent(PlatformActionType actionType) {
        this.ActionType = actionType;
    }

    public PlatformActionType ActionType { get; private set; }
}

public class TriggerOnPlatformAction : Element {

    public PlatformActionType ActionType;

    /// <summary>
    /// Negative values mean unlimited, since only positive values are counted down; for example, 2
    /// allows two triggers, after which 0 blocks every later one.
    /// </summary>
    public int TriggersRemaining = -1;
    
    protected virtual void OnPlatformAction(PlatformActionEvent e) {

        // None turns matching off entirely.
        if(ActionType != PlatformActionType.None) {

            if(e.ActionType == ActionType) {

                if(TriggersRemaining > 0) {
                    --TriggersRemaining;
                } else if(TriggersRemaining == 0) {
                    return;
                }

                OnActionTrigger();


            }
        }
    }

    protected virtual void OnActionTrigger() { }

    protected virtual void Start() {
        Events.RegisterEventHandler<PlatformActionEvent>(OnPlatformAction);
    }
}
