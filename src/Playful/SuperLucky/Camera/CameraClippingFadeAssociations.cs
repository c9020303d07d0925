/*
 * Groups a set of renderers that fade together when the camera's clipping volume touches them.
 * Awake builds MeshFilters and MaterialInstanceControllers as lists parallel to Renderers, storing
 * null for a missing renderer so that index i refers to the same object in all three lists. A
 * controller calls SetFade each frame, checks IsFullyOpaque and GetFadedCount to decide when to
 * stop tracking the group, and uses the lock methods to draw each renderer into a command buffer
 * once per pass.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

using Playful.SuperLucky.Global;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Utilities;

namespace Playful.SuperLucky.Camera
{
    public class CameraClippingFadeAssociations : MonoBehaviour
    {
        /// <summary>
        /// Also sets the size of the controller's collider hit buffer, so one overlap query reports
        /// at most this many colliders.
        /// </summary>
        public const int MaxFadeRenderers = 50;

        public List<Renderer> Renderers = new List<Renderer>();
        public List<MeshFilter> MeshFilters = new List<MeshFilter>();

        public List<MaterialInstanceController> MaterialInstanceControllers = new List<MaterialInstanceController>();

        /// <summary>
        /// Written onto each material controller just before it is asked to fade.
        /// </summary>
        public Vector3 DistFromCameraFadeMinMaxAndMultiplier = new Vector3(0.0f, 1.0f, 1.0f);

        public bool ShouldColorInteriorPixels;
        public Color InteriorPixelColorMultiplier = new Color(0.0f, 0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Per-frame flag: the controller clears it before its overlap test and sets it again for
        /// each group still hit, then passes it to SetFade.
        /// </summary>
        [HideInInspector] public bool IsValid;

        /// <summary>
        /// Remembers the last SetFade request so a repeated value skips the per-renderer loop;
        /// because it starts false, a first SetFade(false) does nothing.
        /// </summary>
        private bool _isFaded = false;

        /// <summary>
        /// True when no renderer that can fade reports a camera-clip fade; null renderers and ones
        /// the builder marks as never fading are skipped, so an empty group counts as opaque.
        /// </summary>
        public bool IsFullyOpaque
        {
            get
            {
                for (int i = 0; i < Renderers.Count; i++)
                {
                    if (Renderers[i] == null)
                        continue;

                    if (FadeAssociationBuilder.GameObjectWontFade(Renderers[i].gameObject))
                        continue;

                    MaterialInstanceController mic = MaterialInstanceController.EnsureController(Renderers[i], null);
                    if (mic.IsCameraClipFaded)
                        return false;
                }
                return true;
            }
        }

        public void Delete()
        {
            // DestroyImmediate removes only this component, leaving the renderers and their
            // material controllers on their objects.
            DestroyImmediate(this);
        }

        /// <summary>
        /// Checks the same renderers as IsFullyOpaque, so it returns 0 exactly when IsFullyOpaque
        /// is true.
        /// </summary>
        public int GetFadedCount()
        {
            int count = 0;
            for (int i = 0; i < Renderers.Count; i++)
            {
                if (Renderers[i] == null)
                    continue;

                if (FadeAssociationBuilder.GameObjectWontFade(Renderers[i].gameObject))
                    continue;

                MaterialInstanceController mic = MaterialInstanceController.EnsureController(Renderers[i], null);
                if (mic.IsCameraClipFaded)
                    count++;
            }
            return count;
        }

        public void SetFade(bool shouldFade)
        {
            if (_isFaded == shouldFade)
                return;
            _isFaded = shouldFade;

            for (int i = 0; i < MaterialInstanceControllers.Count; i++)
            {
                if (MaterialInstanceControllers[i] == null)
                    continue;

                // Index i is shared with Renderers because Awake fills both lists in step, and a
                // null controller is skipped first because Awake stores null in both lists
                // together.
                if (FadeAssociationBuilder.GameObjectWontFade(Renderers[i].gameObject))
                    continue;

                MaterialInstanceController mic = MaterialInstanceControllers[i];
                if (shouldFade)
                {
                    mic.DistFromCameraFadeMinMaxAndMultiplier = DistFromCameraFadeMinMaxAndMultiplier;
                    // This group is passed as the requester in both the request and the release
                    // below, pairing the two calls.
                    mic.RequestFadeOutAndForget(MaterialInstanceController.FadeType.CameraClip, this, 0.0f, false);
                }
                else
                {
                    mic.ReleaseFadeOutAndForget(MaterialInstanceController.FadeType.CameraClip, this, false);
                }
            }
        }

        /// <summary>
        /// Records a draw of submesh 0 for each renderer that has a mesh filter and is not already
        /// locked in this pass, then locks it so later groups skip it; returns whether anything was
        /// recorded.
        /// </summary>
        public bool AddRendererDrawsToCommandBuffer(CommandBuffer commandBuffer, Material mat, int pass)
        {
            bool didDraw = false;
            for (int i = 0; i < Renderers.Count; i++)
            {
                if (MeshFilters[i] == null)
                    continue;

                MaterialInstanceController mic = MaterialInstanceControllers[i];
                if (!mic.IsCameraClipLocked())
                {
                    mic.AddCameraClipLock(this);
                    commandBuffer.DrawRenderer(Renderers[i], mat, 0, pass);
                    didDraw = true;
                }
            }
            return didDraw;
        }

        /// <summary>
        /// The controller calls this after every pass so the next pass can draw the same renderers
        /// again.
        /// </summary>
        public void ClearCameraClipLocks()
        {
            for (int i = 0; i < Renderers.Count; i++)
            {
                if (MeshFilters[i] == null)
                    continue;

                MaterialInstanceController mic = MaterialInstanceControllers[i];
                mic.RemoveCameraClipLock(this);
            }
        }

        /// <summary>
        /// Appends to the two lists, so they line up with Renderers only if they start empty and
        /// Renderers is not changed afterwards.
        /// </summary>
        private void Awake()
        {
            for (int i = 0; i < Renderers.Count; i++)
            {
                if (Renderers[i] != null)
                {
                    // A renderer without a MeshFilter gets a null entry, which the draw and lock
                    // loops skip.
                    MeshFilters.Add(Renderers[i].GetComponent<MeshFilter>());
                    MaterialInstanceControllers.Add(MaterialInstanceController.EnsureController(Renderers[i], null));
                }
                else
                {
                    MaterialInstanceControllers.Add(null);
                    MeshFilters.Add(null);
                }
            }
        }
    }
}
