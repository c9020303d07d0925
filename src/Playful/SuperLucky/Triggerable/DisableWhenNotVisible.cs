/*
 * Switches an object off while its on-screen area is not visible. Start on the owner builds a cube
 * sized to the owner's renderer bounds, or to an override collider's bounds, and adds a second
 * DisableWhenNotVisible to that cube as a helper. The helper's own renderer receives Unity's
 * visibility callbacks and activates or deactivates the tracked owner. The owner's Update keeps
 * the cube at the bounds centre, and the helper destroys its cube once the tracked object is gone.
 */
using System.Linq;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Utility;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Triggerable
{
    public class DisableWhenNotVisible : MonoBehaviour
    {
        [Tooltip("Normally, visibility bounds are calculated by collecting all renderers in this object and children then creating a bounds large enough to represent the collection.  If this override is defined, we use that to generate the bounds instead")]
        public Collider ColliderOverride;

        /// <summary>
        /// Set only on a helper; it names the owner object to toggle.
        /// </summary>
        private GameObject _trackingObject;
        private DisableOutsideOfLongRange _longRangeDisabler;
        /// <summary>
        /// Set only on an owner; it points to the helper on the cube.
        /// </summary>
        private DisableWhenNotVisible _disableHelper;
        private Vector3 _scale;
        private Vector3 _positionOffset;

        public bool Visible;


        private void Start()
        {
            // A helper has its tracking object assigned right after AddComponent, before its own
            // Start runs, so it skips the setup here.
            if (_trackingObject != null)
            {
                return;
            }

            if (!RecalculateScaleAndOffset())
            {
                // Without valid bounds no helper can be made, so this component is removed; it is
                // disabled first, so its Update does not take the missing helper for a lost owner.
                enabled = false;
                Destroy(this);
                return;
            }

            var helperBox = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // Only the collider is removed; the mesh renderer stays because its visibility drives
            // the callbacks.
            Destroy(helperBox.GetComponent<BoxCollider>());
            helperBox.name = "DisableWhenNotVisibleHelper";
            helperBox.transform.localScale = _scale;
            helperBox.transform.position = transform.position + _positionOffset;
            _disableHelper = helperBox.AddComponent<DisableWhenNotVisible>();
            _disableHelper._trackingObject = gameObject;
            // The owner's long-range disabler can veto reactivation in OnBecameVisible.
            _disableHelper._longRangeDisabler = gameObject.FindComponent<DisableOutsideOfLongRange>();

            var meshRenderer = helperBox.GetComponent<MeshRenderer>();

            Visible = meshRenderer.isVisible;
            if (!meshRenderer.isVisible)
            {
                // While the owner is inactive, its Update does not run, so the helper cube stays
                // where it was until the owner is reactivated.
                gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (_disableHelper != null)
            {
                _disableHelper.gameObject.transform.position = transform.position + _positionOffset;
            }
            else if(_trackingObject == null)
            {
                // Reached by a helper whose tracked object was destroyed, or by an owner whose
                // helper is gone; either way, this game object is destroyed.
                Destroy(gameObject);
            }
        }

        private void OnBecameVisible()
        {
            Visible = true;

            if (_trackingObject != null)
            {
                // Reactivates only when there is no long-range disabler or it is not currently
                // disabled.
                if (_longRangeDisabler == null || !_longRangeDisabler.Disabled)
                {
                    _trackingObject.SetActive(true);
                }
            }
            
        }

        private void OnBecameInvisible()
        {
            Visible = false;

            if (_trackingObject != null)
            {
                _trackingObject.SetActive(false);
            }
        }

        private void OnDrawGizmos()
        {
            // Recomputed on every gizmo draw, so the editor box follows the current renderers or
            // collider.
            RecalculateScaleAndOffset();

            Gizmos.color = Color.red;

            Gizmos.DrawWireCube(transform.position + _positionOffset, _scale);
        }

        private bool RecalculateScaleAndOffset()
        {
            var allRenderers = new System.Collections.Generic.List<Renderer>();

            allRenderers.AddRange(GetComponentsInChildren<MeshRenderer>());
            allRenderers.AddRange(GetComponentsInChildren<SkinnedMeshRenderer>());

            // Any static-batched renderer disables the component, and the names of those renderers
            // are listed in the error.
            var staticBatchedRenderers = allRenderers.Where(r => r.isPartOfStaticBatch).Select(r => r.gameObject.name).ToArray();

            if (staticBatchedRenderers.Any())
            {
                DebugPlayful.LogError("This component is unavailable due to static batched rendererers: " + string.Join(",", staticBatchedRenderers));
                return false;
            }

            var bounds = ColliderOverride != null ? ColliderOverride.bounds : EffectUtil.CalculateBounds(allRenderers.ToArray());
            // The scale is the bounds size; for example, a min of (0,0,0) and a max of (2,1,4)
            // give a scale of (2,1,4) and an offset of the centre (1,0.5,2) minus the position.
            _scale = new Vector3(bounds.max.x - bounds.min.x, bounds.max.y - bounds.min.y, bounds.max.z - bounds.min.z);
            _positionOffset = bounds.center - transform.position;

            if (_scale.sqrMagnitude.IsZero())
            {
                DebugPlayful.LogError("This component is unavailable due to zero scale");
                return false;
            }

            return true;
        }
    }
}
