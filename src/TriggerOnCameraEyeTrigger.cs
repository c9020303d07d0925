/*
 * Abstract base that tracks which colliders tagged PlayerEye are inside this trigger and turns
 * their arrivals and departures into overridable hooks. OnEyeEnter and OnEyeExit fire once per
 * distinct eye. OnFirstEyeEnter and OnLastEyeExit fire when the tracked count moves from 0 to 1 or
 * from 1 to 0.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class TriggerOnCameraEyeTrigger : Element {

    #region PRIVATE VARIABLES

    private List<Collider> Eyes = new List<Collider>();

    #endregion

    #region PRIVATE METHODS

    private void HandleEyeEnter(Collider eye) {

        if(eye == null) {
            return;
        }


        // A collider that is already tracked is ignored, so a repeated enter fires no hooks.
        if(!Eyes.Contains(eye)) {
            Eyes.Add(eye);
            // An exception from the per-eye hook is logged instead of thrown, so the count-based
            // hook after it still runs.
            try {
                OnEyeEnter();
            } catch(System.Exception e) {
                Debug.LogException(e);
            }

            if(Eyes.Count == 1) {
                OnFirstEyeEnter();
            }
        }

    }

    private void HandleEyeExit(Collider eye) {
        if(eye == null) {
            return;
        }


        // Remove returns false for an eye that was never tracked, which keeps stray exits away
        // from the hooks.
        if(Eyes.Remove(eye)) {
            try {
                OnEyeExit();
            } catch(System.Exception e) {
                Debug.LogException(e);
            }
            if(Eyes.Count == 0) {
                OnLastEyeExit();
            }
        }

    }


    protected virtual void OnTriggerEnter(Collider other) {
        if(other.CompareTag("PlayerEye")) {
            HandleEyeEnter(other);
        }
    }

    protected virtual void OnTriggerExit(Collider other) {
        if(other.CompareTag("PlayerEye")) {
            HandleEyeExit(other);
        }
    }

    protected virtual void OnEyeEnter() {

    }

    protected virtual void OnEyeExit() {
    }

    protected virtual void OnFirstEyeEnter() {

    }

    protected virtual void OnLastEyeExit() {

    }

    #endregion
}
