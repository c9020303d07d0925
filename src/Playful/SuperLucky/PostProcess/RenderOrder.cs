/*
 * Once at Start, gives every instanced material returned for this component the render queue
 * _renderQueue plus _renderQueueOffset, skipping null entries; for example Transparent (3000) with
 * an offset of 2 gives 3002.
 */
using Playful.SuperLucky.Utilities;
using UnityEngine;
using UnityEngine.Rendering;

namespace Playful.SuperLucky.PostProcess {
	[AddComponentMenu("")]
	public class RenderOrder : MonoBehaviour {
		//Variables
		[SerializeField] private int _renderQueueOffset = 0;
		[SerializeField] private RenderQueue _renderQueue = RenderQueue.Transparent;

		#region Unity Methods
		private void Start() {
			Material[] targetMaterials = MaterialInstanceController.RequestInstancedMaterials(this, this);
			if (targetMaterials == null) {
				return;
			}

			for (int i = 0; i < targetMaterials.Length; i++) {
				if (targetMaterials[i] == null) {
					continue;
				}

				targetMaterials[i].renderQueue = (int)_renderQueue + _renderQueueOffset;
			}
		}
		#endregion
	}
}
