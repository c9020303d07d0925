using UnityEngine;

namespace Playful.SuperLucky.Effects {
	public class DetachObject : MonoBehaviour {

		/// <summary>
		/// Assigning a null parent keeps the current world position, rotation and scale. This runs
		/// once; later reparenting stays.
		/// </summary>
		void Start () {
			//unparent to get rid of transform issues.
			transform.parent = null;
		}	
	}
}
