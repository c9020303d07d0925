/*
 * Turns off shadow casting on this object's Light at start; an object without a Light is left
 * unchanged.
 */
using UnityEngine;

public class TurnOffMyShadows : MonoBehaviour {

    #region PRIVATE METHODS

    private void Start() {
        if(GetComponent<Light>() != null) {
            GetComponent<Light>().shadows = LightShadows.None;
        }
    }

    #endregion
}
