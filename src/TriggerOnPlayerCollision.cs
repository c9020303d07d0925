/*
 * Base class that turns player collision events and physics collisions with objects tagged Player
 * into OnPlayerEnter, OnPlayerStay and OnPlayerExit hooks. Enter and stay share one per-frame gate
 * in CheckTrigger, and exit is never gated. HitBody and CollisionNormal are set before each hook,
 * so overrides can read them.
 */
using Playful.SuperLucky.Gameplay.Player;

using UnityEngine;

public class TriggerOnPlayerCollision : Element {

    #region PUBLIC VARIABLES

    public bool PlayerIsInside { get; private set; }

    public bool IsTriggerTailSwipe { get; private set; }

    public Collision LastCollisionInfo { get; set; }

    protected Vector3 CollisionNormal { get; set; }

    protected Rigidbody HitBody { get; set; }

    #endregion

    #region PRIVATE VARIABLES

    private int _lastTriggerFrame;

    #endregion

    #region PUBLIC API



    #endregion

    #region PRIVATE METHODS

    /// <summary>
    /// Passes at most once per frame across the event, enter and stay paths. For example, if the
    /// event fires on frame 100, a physics enter on frame 100 still sets PlayerIsInside but skips
    /// OnPlayerEnter. IsTriggerTailSwipe changes only when the gate passes, and the physics paths
    /// always pass false.
    /// </summary>
    private bool CheckTrigger(bool isTailSwipe = false) {

        if(Time.frameCount != _lastTriggerFrame) {
            IsTriggerTailSwipe = isTailSwipe;
            _lastTriggerFrame = Time.frameCount;
            return true;
        }
        return false;

    }

    protected virtual void Awake() {
        Events.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerCollision);
    }

    private void OnPlayerCollision(PlayerCollisionEvent e) {
        if(CheckTrigger(e.CollisionType == PlayerCollisionType.TailSwipe)) {
            HitBody = e.Controller.GetComponent<Rigidbody>();
            CollisionNormal = e.HitNormal;
            OnPlayerEnter(e.Controller);
        }
    }

    protected virtual void OnPlayerEnter(PlayerController player) {
    }

    protected virtual void OnPlayerStay(PlayerController player) {

    }

    protected virtual void OnPlayerExit(PlayerController player) {

    }

    /// <summary>
    /// This is not a Unity message name, so it runs only when called explicitly, for example by a
    /// subclass.
    /// </summary>
    protected void EvaluateCollisionStay(Collision collision) {
        if(collision.transform.CompareTag("Player")) {

            HitBody = collision.rigidbody;

            this.PlayerIsInside = true;

            if(CheckTrigger()) {
                this.CollisionNormal = collision.contacts[0].normal;
                OnPlayerStay(PlayerController.Instance);
            }
        }

    }

    public void OnCollisionEnter(Collision collision) {

        if(collision.transform.CompareTag("Player")) {

            HitBody = collision.rigidbody;

            this.PlayerIsInside = true;

            if(CheckTrigger()) {
                this.CollisionNormal = collision.contacts[0].normal;
                OnPlayerEnter(PlayerController.Instance);
            }
        }

    }

    public void OnCollisionExit(Collision collision) {

        if(collision.transform.CompareTag("Player")) {

            HitBody = collision.rigidbody;

            this.PlayerIsInside = false;

            CollisionNormal = Vector3.zero;

            OnPlayerExit(PlayerController.Instance);

        }

    }

    #endregion

}
