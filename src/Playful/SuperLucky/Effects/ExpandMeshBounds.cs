/*
 * Enlarges the mesh bounds at Start, either by a fixed amount per axis or to a very large box, so
 * the renderer's culling uses the bigger box. Bounds.extents is half the size, so an expand of
 * (1,0,0) widens the box by 2 on x.
 */
using UnityEngine;

namespace Playful.SuperLucky.Effects {
	[RequireComponent (typeof (MeshFilter))]
	public class ExpandMeshBounds : MonoBehaviour {

		[SerializeField]
		private Vector3 _boudsExpand = Vector3.zero;

		[SerializeField]
		private bool _infiniteExpand = false;

		private Mesh _thisMesh;

		void Start () {
			Bounds tempBounds = gameObject.GetComponent<MeshFilter>().mesh.bounds;
			if(_infiniteExpand) {
				// Only the extents change; the bounds centre stays where it was.
				tempBounds.extents = new Vector3(10000, 10000, 10000);
			} else {
				tempBounds.extents = tempBounds.extents + _boudsExpand;
			}
			gameObject.GetComponent<MeshFilter>().mesh.bounds = tempBounds;
		}
	}
}
