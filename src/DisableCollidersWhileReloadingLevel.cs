/*
 * While GameHook reports a level transition, turns off every collider found under this object at
 * Start. They are turned back on once three seconds pass with no transition.
 */
using UnityEngine;
public class DisableCollidersWhileReloadingLevel : MonoBehaviour {
    private Collider[] _colliders;
    private float _timeRemaining;
    private bool _colliderState = true;
	void SetColliderState(bool state)
    {
        // Colliders are written only when the wanted state differs from _colliderState, not on
        // every frame. Colliders destroyed since Start are skipped.
        if(_colliderState != state)
        {
            _colliderState = state;
            for(int colliderCounter = 0; colliderCounter < _colliders.Length; colliderCounter ++)
            {
                Collider currentCollider = _colliders[colliderCounter];
                if(currentCollider == null) continue;
                currentCollider.enabled = _colliderState;
            }
        }
    }
	// Update is called once per frame
	void Update () 
    {
	    if(GameHook.Instance != null && GameHook.Instance.TransitioningTolevel == true)
        {
            SetColliderState(false);
            // This is reset on every frame of the transition, so the three-second countdown starts
            // only when the transition ends.
            _timeRemaining = 3;
        }
        else if(_timeRemaining > 0)
        {
            _timeRemaining -= Time.deltaTime;
        }
        else
        {
            SetColliderState(true);
        }
	}
    

    void Start()
    {
        _colliders = GetComponentsInChildren<Collider>();
    }
}
