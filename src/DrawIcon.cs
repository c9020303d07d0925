using UnityEngine;

/// <summary>
/// Must exist on any object we want a Gizmos icon drawn for.
/// </summary>
public class DrawIcon : MonoBehaviour {
	// Draw the icon of this texture above us.
	public Texture2D Icon;

	void OnDrawGizmos() {
		if (Icon != null) {
			// Lifts the icon one unit so it sits above the object's pivot.
			Vector3 heightPos = transform.position;
			heightPos.y += 1;
			Gizmos.DrawIcon(heightPos, Icon.name, true);
		}
	}
}
