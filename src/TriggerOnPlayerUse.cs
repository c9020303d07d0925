/*
 * Forwards pickup use, throw and drop events to virtual hooks that subclasses override. The events
 * arrive through the LocalEvents component that this class requires on the same object.
 */
using Playful.Events;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Events;

using UnityEngine;

[RequireComponent(typeof(LocalEvents))]
public class TriggerOnPlayerUse : MonoBehaviour {

    #region PUBLIC VARIABLES

    /// <summary>
    /// True only when a player exists and the object it has picked up is this transform.
    /// </summary>
    public bool IsBeingHeld { get { return PlayerController.Instance != null && PlayerController.Instance.PickedUpObject == this.transform; } }

    #endregion

    #region PUBLIC API

    protected virtual void OnPlayerUse(PickupController.UsedEvent useEvent) {
    }

    protected virtual void OnPlayerThrow(PickupController.ThrownEvent throwEvent) {
    }

    protected virtual void OnPlayerDrop(PickupController.DroppedEvent dropEvent) {
    }

    #endregion

    #region PRIVATE METHODS


    protected virtual void Start() {
        this.RegisterEventHandler<PickupController.UsedEvent>(OnPlayerUse, true);
        this.RegisterEventHandler<PickupController.ThrownEvent>(OnPlayerThrow, true);
        this.RegisterEventHandler<PickupController.DroppedEvent>(OnPlayerDrop, true);
    }

    #endregion
}
