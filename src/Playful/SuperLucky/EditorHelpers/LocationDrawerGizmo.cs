/*
 * Draws scene-view gizmos: a magenta wire sphere of Radius at the offset position, plus 100-unit
 * lines straight up and down from the object.
 */
using UnityEngine;

namespace Playful.SuperLucky.EditorHelpers
{
    public class LocationDrawerGizmo : MonoBehaviour {

        public Vector3 offset;
        public float Radius = 2f;
        void OnDrawGizmos() {
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireSphere(transform.position + offset, Radius);
			Gizmos.DrawLine(transform.position,transform.position + Vector3.up * 100f);
			Gizmos.DrawLine(transform.position,transform.position + Vector3.down * 100f);
			// Restores white so later gizmo drawing does not inherit magenta.
			Gizmos.color = Color.white;
        }
    }
}
