using UnityEngine;

/// <summary>
/// Spawn an object at the start of level.
/// </summary>
public class InstantiateAtStart : MonoBehaviour {
    public GameObject ObjectToInstantiate;

    void Start() {
    	if(ObjectToInstantiate != null) {

    		var go = Instantiate(ObjectToInstantiate);
    		// Parented and reset to local identity, so the spawn follows this transform's
    		// placement and scale.
    		go.transform.parent = transform;
    		go.transform.localPosition = Vector3.zero;
    		go.transform.localRotation = Quaternion.identity;
    		go.transform.localScale = Vector3.one;
    	}
    }

}
