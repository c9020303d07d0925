/*
 * Each time this component is enabled, deactivates the assigned ToDisable object if one is set.
 */
using UnityEngine;

public class DisableObjectOnEnable : MonoBehaviour 
{
    public GameObject ToDisable;
    void OnEnable()
    {
        if( ToDisable != null )
        {
            ToDisable.SetActive( false );
        }
    }
}
