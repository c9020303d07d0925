using UnityEngine;

/// <summary>
/// Set an object active or inactive depending on whether or not a door is present.
/// </summary>
public class UISetActiveIfDoorExists : MonoBehaviour
{
    /// <summary>
    /// Used when a door exists.
    /// </summary>
    public GameObject IfDoorExists;

    /// <summary>
    /// Used when a door does not exist.
    /// </summary>
    public GameObject IfDoorDoesNotExist;

    /// <summary>
    /// Use start as we need all of the scene objects to start up before our search.
    /// </summary>
    void Start()
    {
        // Any TriggerLoadLevel in the loaded scenes counts, including ones on inactive-parent
        // checks that FindObjectOfType skips; inactive objects are not found.
        bool doorExists = FindObjectOfType<TriggerLoadLevel>() != null;

        if(IfDoorExists != null)
        {
            IfDoorExists.SetActive(doorExists);
        }

        if(IfDoorDoesNotExist != null)
        {
            IfDoorDoesNotExist.SetActive(!doorExists);
        }
    }
}
