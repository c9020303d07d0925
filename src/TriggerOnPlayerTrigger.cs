/*
 * Base class that turns trigger volumes and PlayerTriggerEvent messages into enter, stay and exit
 * hooks for the player and the companion. Enters from both sources pass through one per-frame
 * gate, which also requires PlayerController.Instance. Stays run only when EvaluateTriggerStay is
 * called, and exits are never gated. In this class only the physics callbacks change the inside
 * flags, so the event path calls OnPlayerEnter without setting PlayerIsInside.
 */
using Playful.SuperLucky.Gameplay.Player;

using UnityEngine;

public class TriggerOnPlayerTrigger : Element {

    #region PUBLIC VARIABLES

    public bool PlayerIsInside { get; protected set; }

    public bool CompanionIsInside { get; protected set; }

    /// <summary>
    /// Taken from the event on the event path and reset to false by physics enters and stays, so
    /// overrides can tell a tail swipe apart.
    /// </summary>
    public bool CurrentTriggerIsTailSwipe { get; private set; }

    /// <summary>
    /// When set, PlayerTriggerEvent messages are ignored, while physics triggers still run.
    /// </summary>
    public bool DoesNotRespondToTriggerVolumes;

    #endregion

    #region PRIVATE VARIABLES

    private int _lastTriggerFrame;

    #endregion

    #region PUBLIC API

    public static bool IsPlayerTrigger(Collider other) {
        return other.CompareTag("Player");
    }

    public static bool IsCompanionTrigger(Collider other) {
        return other.CompareTag("Companion");
    }

    protected virtual void OnPlayerEnter(PlayerController player) {
    }

    protected virtual void OnPlayerExit(PlayerController player) {

    }

    protected virtual void OnPlayerStay(PlayerController player) {

    }

    protected virtual void OnCompanionEnter(PlayerController player, Collider companionCollider) {

    }

    protected virtual void OnCompanionExit(PlayerController player, Collider companionCollider) {

    }

    protected virtual void OnCompanionStay(PlayerController player, Collider companionCollider) {
    }

    #endregion

    #region PRIVATE METHODS

    /// <summary>
    /// Player and companion enters share this gate. If both enter on the same frame, whichever
    /// Unity reports first gets its hook, and the other only sets its inside flag.
    /// </summary>
    private bool CheckTrigger() {

        if(Time.frameCount != _lastTriggerFrame && PlayerController.Instance != null) {
            _lastTriggerFrame = Time.frameCount;
            return true;
        }
        return false;

    }

    protected virtual void Awake() {
        Events.RegisterEventHandler<PlayerTriggerEvent>(OnPlayerTrigger);
    }

    protected virtual void OnDestroy() {
    }

    protected virtual void OnPlayerTrigger(PlayerTriggerEvent e) {

        // Under Unity's equality a destroyed component compares equal to null, so a destroyed or
        // disabled listener returns early.
        if(this == null || !enabled) {
            return;
        }

        if(DoesNotRespondToTriggerVolumes) {
            return;
        }

        // A null Other is treated as targeting every listener; otherwise only hits on this
        // object or its descendants count, and only these use up the frame's enter.
        if(e.Other == null || e.Other.transform == this.transform || HelperFunctions.IsDeepChildOf(e.Other.transform, this.transform)) {
            if(CheckTrigger()) {
                CurrentTriggerIsTailSwipe = e.IsTailSwipe;

                OnPlayerEnter(e.Controller);
            }
        }
    }

    protected virtual void OnTriggerEnter(Collider other) {

        if(IsPlayerTrigger(other)) {

            this.CurrentTriggerIsTailSwipe = false;
            this.PlayerIsInside = true;

            if(CheckTrigger()) {

                OnPlayerEnter(PlayerController.Instance);

            }

        }

        if(IsCompanionTrigger(other)) {
            this.CompanionIsInside = true;

            if(CheckTrigger()) {
                OnCompanionEnter(PlayerController.Instance, other);
            }
        }
    }

    /// <summary>
    /// This call is not gated per frame, so every call reaches the stay hooks; player stays also
    /// clear the tail-swipe flag.
    /// </summary>
    protected void EvaluateTriggerStay(Collider other) {
        if(IsPlayerTrigger(other)) {
            this.CurrentTriggerIsTailSwipe = false;
            OnPlayerStay(PlayerController.Instance);
        }

        if(IsCompanionTrigger(other)) {
            OnCompanionStay(PlayerController.Instance, other);
        }
    }

    //Note: OnTriggerStay stacks on OnTriggerStay from children so cannot be
    //overwritten.

    private void OnTriggerExit(Collider other) {

        // Exits skip the frame gate, so an exit is reported even on a frame where an enter has
        // already fired.
        if(IsPlayerTrigger(other)) {
            this.PlayerIsInside = false;

            OnPlayerExit(PlayerController.Instance);

        }

        if(IsCompanionTrigger(other)) {
            this.CompanionIsInside = false;
            OnCompanionExit(PlayerController.Instance, other);
        }
    }

    #endregion

}
