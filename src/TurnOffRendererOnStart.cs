/*
 * Hides this object's renderer once at start, if it has one; the object itself stays active.
 */
using UnityEngine;

public class TurnOffRendererOnStart : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Renderer renderer = GetComponent<Renderer>();
		if(renderer != null) {
			renderer.enabled = false;
		}
	}
}
