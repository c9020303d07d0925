/*
 * Switches the render queue of the materials on a list of renderers, either permanently or while a
 * condition on the main camera holds. OnEnable fills an empty list with this object's renderer and
 * applies at once in Always mode, while Update checks the other modes each frame. Applying takes
 * instanced materials from MaterialInstanceController and records their old queues; removing
 * writes those queues back and releases the instances. A shared flag makes both calls do nothing
 * when the state already matches, so they can be called every frame. OnDisable always removes.
 */
using Playful.SuperLucky.Utilities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Playful.SuperLucky.PostProcess {
    public class SelectiveRenderOrder : MonoBehaviour {

        public enum RenderQueueApplyType
        {
            Always, OnlyWhenFar, OnlyWhenNear, InsideTrigger, OutsideTrigger
        }

        public enum PlayfulRenderQueue
        {
            /// <summary>
            /// These values are used directly as render queue numbers by the cast in
            /// TryApplyRenderQueue.
            /// </summary>
            NearOpaque=1600, Opaque=2000, FarOpaque=2300, Shell=2400
        }

        [SerializeField]
        [Tooltip("When the render queue should be applied")]
        private RenderQueueApplyType _applyType;

        [SerializeField]
        [Tooltip("When the camera is nearer than this and the apply mode is set to OnlyWhenNear, the render queue setting will be applied")]
        private float _nearSquaredDistance;

        [SerializeField]
        [Tooltip("When the camera is further than this and the apply mode is set to OnlyWhenFar, the render queue setting will be applied")]
        private float _farSquaredDistance;

        [SerializeField]
        private BoxCollider _trigger;

        [SerializeField]
        [Tooltip("Which render queue to apply when the apply type condition is satisfied")]
        private PlayfulRenderQueue _renderQueue = PlayfulRenderQueue.Opaque;

        [SerializeField]
        private List<Renderer> _applyTo;

        /// <summary>
        /// Holds each material instance's queue from before it was overwritten, keyed by instance,
        /// so it can be restored.
        /// </summary>
        private Dictionary<Material, int> _defaultMaterialQueues;
        private bool _renderQueueApplied;

        #region Custom Methods
        private void TryApplyRenderQueue()
        {
            if(_renderQueueApplied)
            {
                return;
            }
            // Set before the loop, so a second call while applied does nothing.
            _renderQueueApplied = true;

            _defaultMaterialQueues = new Dictionary<Material, int>();

            foreach(Renderer target in _applyTo)
            {
                if(target == null)
                {
                    continue;
                }
                
				Material[] targetMaterials = MaterialInstanceController.RequestInstancedMaterials(this, target);
                
				for (int i=0; i<targetMaterials.Length; i++)
				{
					// Add throws on a material instance already recorded in this pass.
					_defaultMaterialQueues.Add(targetMaterials[i], targetMaterials[i].renderQueue);
					targetMaterials[i].renderQueue = (int)_renderQueue;
				}
			}
        }

		private void TryRemoveRenderQueue()
		{
			if (!_renderQueueApplied)
			{
				return;
			}
			_renderQueueApplied = false;

			foreach (KeyValuePair<Material, int> pair in _defaultMaterialQueues)
			{
                // Queues go back on the recorded instances before the controller is asked to
                // release them.
                pair.Key.renderQueue = pair.Value;
			}

			foreach (Renderer target in _applyTo)
			{
				if (target == null)
				{
					continue;
				}

                MaterialInstanceController.ReleaseInstancedMaterials(this, target);
			}

			_defaultMaterialQueues = new Dictionary<Material, int>();
		}
		#endregion

		#region Unity Methods

		private void Reset() {
			_applyTo = new List<Renderer>();
			Renderer renderer = GetComponent<Renderer>();
			if (renderer != null) {
				_applyTo.Add(renderer);
			}
		}

		private void OnEnable()
        {
            // if list is empty try adding the current renderer
			if (_applyTo == null || _applyTo.Count == 0) {
				// GetComponent may return null here; both loops skip null entries.
				_applyTo = new List<Renderer>() {
					GetComponent<Renderer>(),
				};
			}

			// Other modes are applied by Update once their condition is checked.
			if (_applyType != RenderQueueApplyType.Always)
            {
                return;
            }

			TryApplyRenderQueue();
        }

        private void OnDisable() {
            // Set all materials back to default 
            TryRemoveRenderQueue();
        }

        private void Update()
        {
            // Always mode was applied in OnEnable and needs no per-frame check.
            if(_applyType == RenderQueueApplyType.Always)
            {
                return;
            }

            UnityEngine.Camera mainCamera = UnityEngine.Camera.main;
            if(mainCamera == null)
            {
                // With no main camera, the current state is kept.
                return;
            }

            Vector3 camPos = mainCamera.transform.position;
            bool shouldApply = false;

            switch (_applyType)
            {
                case RenderQueueApplyType.OnlyWhenFar:
                    // The test is strict: with a threshold of 400 and the camera 20 units away
                    // (400), nothing is applied; at 25 units (625) it is.
                    shouldApply = (camPos - transform.position).sqrMagnitude > _farSquaredDistance;
                    break;
                case RenderQueueApplyType.OnlyWhenNear:
                    shouldApply = (camPos - transform.position).sqrMagnitude < _nearSquaredDistance;
                    break;
                case RenderQueueApplyType.InsideTrigger:
                    // Uses the collider's world-space bounding box, so a rotated box is tested by
                    // its axis-aligned extent.
                    shouldApply = _trigger.bounds.Contains(camPos);
                    break;
				case RenderQueueApplyType.OutsideTrigger:
					shouldApply = !_trigger.bounds.Contains(camPos);
					break;
			}

            if(shouldApply)
            {
                TryApplyRenderQueue();
            }
            else
            {
                TryRemoveRenderQueue();
            }
        }
		#endregion

        private void OnDrawGizmosSelected() {
            Color col = Color.magenta;
            col.a = 0.5f;
            Gizmos.color = col;
            switch(_applyType)
            {
                case RenderQueueApplyType.OnlyWhenFar:
                    // The radius is the square root of the squared threshold; the trigger modes
                    // draw nothing.
                    Gizmos.DrawSphere(transform.position, Mathf.Sqrt(_farSquaredDistance));
                    break;
                case RenderQueueApplyType.OnlyWhenNear:
                    Gizmos.DrawSphere(transform.position, Mathf.Sqrt(_nearSquaredDistance));
                    break;
            }
            Gizmos.color = Color.white;
        }
    }
}
