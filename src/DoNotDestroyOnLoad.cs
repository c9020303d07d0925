/*
 * Marks its game object to survive scene loads, but only when it is a root object. A child object
 * only logs a warning.
 */
using UnityEngine;

public class DoNotDestroyOnLoad : MonoBehaviour {
    void Start()
    {
        if (transform.parent != null)
        {
            Debug.LogWarning("Can't set DontDestroyOnLoad for " + name + " because it's parented to another object.  If it's parent is set to DontDestroyOnLoad, then this behavior is fine.");
        }
        else
        {
            GameObject.DontDestroyOnLoad(gameObject);
        }
    }
}
