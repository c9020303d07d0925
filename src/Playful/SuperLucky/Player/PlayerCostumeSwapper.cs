/*
 * Makes a player model show the active costume. It swaps the mesh and materials on the head, body,
 * feet and cape skinned renderers, and spawns attachment objects on named bones. AutoApply scans a
 * hierarchy for animators whose names match, adds this component to each, and fills the four
 * renderer fields by matching child renderer names. Reset forces that same scan. At runtime, Awake
 * subscribes to the costume manager's change event and Start applies the current head and body
 * costumes. Each later change is then applied in default mode. Head and body costumes keep
 * separate lists of spawned attachments, and each list is destroyed on that part's next swap.
 */
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Outline;
using Playful.SuperLucky.Player;
using Playful.SuperLucky.Effects;
using Playful.Unity.Debug;
using Playful.Unity.Utility;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.Rendering;

namespace Playful.SuperLucky.Player
{
    public class PlayerCostumeSwapper : MonoBehaviour
    {
        #region Inspector Fields

        /// <summary>
        /// These four renderers stay in place and receive each costume's mesh; they are filled by
        /// name matching in AutoApplyDirect.
        /// </summary>
        [Header("Scene / Prefab Hierarchy Reference")]
        [SerializeField]
        private SkinnedMeshRenderer  _headLuckyMeshPrefabComponent;

        [SerializeField]
        private SkinnedMeshRenderer _bodyLuckyMeshPrefabComponent;

        [SerializeField]
        private SkinnedMeshRenderer  _feetLuckyMeshPrefabComponent;

        [SerializeField]
        private SkinnedMeshRenderer  _capeLuckyMeshPrefabComponent;

        #endregion

        #region Public Fields

        /// <summary>
        /// Raised once for every attachment spawned, after its layer, transform and renderer have
        /// been set up.
        /// </summary>
        public static OnAttachmentAddedDelegate OnAttachmentAdded;

        #endregion

        #region Active Attachments

        /// <summary>
        /// The dot matches any single character, so each pattern accepts "LuckyRev0" plus exactly
        /// one more character and the given suffix. The head renderer shares its name pattern with
        /// the animator root.
        /// </summary>
        const string LuckyMatch = @"^LuckyRev0.$";
        const string HeadRegexPattern = @"^LuckyRev0.$";
        const string BodyRegexPattern = @"^LuckyRev0. Body$";
        const string FeetRegexPattern = @"^LuckyRev0. Feet$";
        const string CapeRegexPattern = @"^LuckyRev0. Cape$";

        /// <summary>
        /// The lists own the spawned instances, so the next swap of that part can destroy them.
        /// Swapping the head leaves the body's attachments alone, and the reverse.
        /// </summary>
        private List<GameObject> _activeAttachmentsHead = new List<GameObject>();
        private List<GameObject> _activeAttachmentsBody = new List<GameObject>();

        #endregion

        /// <summary>
        /// Static scratch lists are shared by every instance and cleared before each fill, which
        /// avoids allocating on each scan.
        /// </summary>
        private static List<SkinnedMeshRenderer> _meshRendererCollection = new List<SkinnedMeshRenderer>();

        private static List<Animator> _animatorCollection = new List<Animator>();

        /// <summary>
        /// Captured once from the first swapper to apply a costume, then handed to every costume.
        /// </summary>
        private static Transform _defaultRendererAnchorOverride = null;

        /// <summary>
        /// The first renderer whose name matches wins. If none matches, the field keeps its
        /// previous value.
        /// </summary>
        private static void ApplyField(ref SkinnedMeshRenderer targetRenderer, string pattern)
        {
            // find the SkinnedMeshRenderer for the lucky mesh
            for (int i = 0; i < _meshRendererCollection.Count; ++i)
            {
                var child = _meshRendererCollection[i];
                if (!Regex.IsMatch(child.name, pattern))
                {
                    continue;
                }

                // we found the lucky mesh prefab
                targetRenderer = child;
                break;
            }
        }

        #region Class Methods Static

        /// <summary>
        /// Without force, an existing swapper counts as already set up and is left as it is. Reset
        /// passes true to scan again.
        /// </summary>
        private static void AutoApplyDirect(GameObject go, bool force = false)
        {
            var meshSwapper = go.GetComponent<PlayerCostumeSwapper>();
            if (meshSwapper == null)
            {
                meshSwapper = go.AddComponent<PlayerCostumeSwapper>();
            }
            else if (!force)
            {
                // has already been applied before
                return;
            }

            _meshRendererCollection.Clear();
            // Inactive children are included, so renderers hidden by an earlier empty swap are
            // still found.
            go.GetComponentsInChildren(true, _meshRendererCollection);

            // set references to the original components which will be used to display the currently active costume
            ApplyField(ref meshSwapper._headLuckyMeshPrefabComponent, HeadRegexPattern);
            ApplyField(ref meshSwapper._bodyLuckyMeshPrefabComponent, BodyRegexPattern);
            ApplyField(ref meshSwapper._feetLuckyMeshPrefabComponent, FeetRegexPattern);
            ApplyField(ref meshSwapper._capeLuckyMeshPrefabComponent, CapeRegexPattern);
        }

        /// <summary>
        /// Each matching animator gets its own swapper. Objects that already have one are skipped,
        /// because force is false here.
        /// </summary>
        public static void AutoApply(GameObject go)
        {
            _animatorCollection.Clear();
            go.GetComponentsInChildren(true, _animatorCollection);
            for (int i = 0; i < _animatorCollection.Count; ++i)
            {
                var child = _animatorCollection[i];
                if (!Regex.IsMatch(child.name, LuckyMatch))
                {
                    continue;
                }

                AutoApplyDirect(child.gameObject);
            }
        }

        #endregion

        #region Callbacks

        private void Awake()
        {
            // This is paired with the removal in OnDestroy, so the static event does not keep
            // calling destroyed swappers.
            PlayerCostumeManager.OnActiveCostumeChanged += this.OnActiveCostumeChanged;
        }

        private void Reset()
        {
            AutoApplyDirect(gameObject, true);
        }

        private void OnDestroy()
        {
            PlayerCostumeManager.OnActiveCostumeChanged -= this.OnActiveCostumeChanged;
        }

        private void Start()
        {
            // Both calls go through ApplyCostume, which ignores a null costume.
            this.ApplyCostume(PlayerCostumeManager.Instance.ActiveCostumeHead);
            this.ApplyCostume(PlayerCostumeManager.Instance.ActiveCostumeBody);
        }

        #endregion

        #region Manipulation

        public void ApplyCostume(PlayerCostume newCostume, bool uiMode = false)
        {
            // On the first call the head renderer must already be assigned, since its probe anchor
            // becomes the shared default.
            if (_defaultRendererAnchorOverride == null)
            {
                // While capturing the mesh renderers we store their anchor point here
                _defaultRendererAnchorOverride = _headLuckyMeshPrefabComponent.probeAnchor;

                // Tell costumes about this default anchor
                PlayerCostume.SetMeshRendererDefaultAnchorOverride(_defaultRendererAnchorOverride);
            }

            if (newCostume != null)
            {
                // The same mode decides the renderer settings applied to the meshes and
                // attachments below.
                newCostume.SwitchMode(uiMode ? PlayerCostume.Mode.UI : PlayerCostume.Mode.Default);

                // Both casts are checked on their own, so a single costume object is applied as
                // head, as body, or as both.
                var headCostume = newCostume as PlayerCostumeHead;
                if (headCostume != null)
                {
                    ApplyHeadCostume(headCostume, uiMode);
                }

                var bodyCostume = newCostume as PlayerCostumeBody;
                if (bodyCostume != null)
                {
                    ApplyBodyCostume(bodyCostume, uiMode);
                }
            }
        }

        private void ApplyHeadCostume(PlayerCostumeHead headCostume, bool uiMode)
        {
            // A costume without a head mesh hides the head renderer instead of keeping the old
            // mesh.
            if (headCostume.Head != null)
            {
                this.SwapAndRepairSkinnedMeshInstance(_headLuckyMeshPrefabComponent, headCostume.Head, uiMode);
            }
            else
            {
                this.SwapAndRepairSkinnedMeshInstance(_headLuckyMeshPrefabComponent, null, uiMode);
            }

            this.SwapAttachments(ref _activeAttachmentsHead, headCostume, uiMode);
        }

        private void ApplyBodyCostume(PlayerCostumeBody bodyCostume, bool uiMode)
        {
            if (bodyCostume.Body != null)
            {
                this.SwapAndRepairSkinnedMeshInstance(_bodyLuckyMeshPrefabComponent, bodyCostume.Body, uiMode);
            }
            else
            {
                this.SwapAndRepairSkinnedMeshInstance(_bodyLuckyMeshPrefabComponent, null, uiMode);
            }

            // Feet and cape follow the same rule as the body: a missing mesh hides that part.
            if (bodyCostume.Feet != null)
            {
                this.SwapAndRepairSkinnedMeshInstance(_feetLuckyMeshPrefabComponent, bodyCostume.Feet, uiMode);
            }
            else
            {
                this.SwapAndRepairSkinnedMeshInstance(_feetLuckyMeshPrefabComponent, null, uiMode);
            }

            if (bodyCostume.Cape != null)
            {
                this.SwapAndRepairSkinnedMeshInstance(_capeLuckyMeshPrefabComponent, bodyCostume.Cape, uiMode);
            }
            else
            {
                this.SwapAndRepairSkinnedMeshInstance(_capeLuckyMeshPrefabComponent, null, uiMode);
            }

            this.SwapAttachments(ref _activeAttachmentsBody, bodyCostume, uiMode);
        }

        private void SwapAttachments(ref List<GameObject> activeAttachments, PlayerCostume costume, bool uiMode)
        {
            // Old attachments are destroyed before new ones spawn, even when the new costume has
            // none.
            activeAttachments.ForEach(Destroy);
            activeAttachments.Clear();

            if (costume.Attachments == null)
            {
                return;
            }

            for (int i = 0; i < costume.Attachments.Length; i++)
            {
                PlayerCostume.Attachment attachment = costume.Attachments[i];
                if (attachment.MeshRenderer == null)
                {
                    DebugPlayful.LogError("Attachment is corrupt and has no renderer, skipping");
                    continue;
                }
                // The bone is found by name under this player. A missing bone or renderer logs an
                // error and skips only that attachment.
                Transform t = HelperFunctions.FindChildObject(this.transform, attachment.BoneName);
                if (t == null)
                {
                    DebugPlayful.LogErrorFormat("Bone {0} not found on Player, skipping", attachment.BoneName);
                    continue;
                }
                // The instance is parented to the bone, and its local position and rotation are
                // then zeroed so it sits exactly on the bone.
                var newAttachmentObject = Instantiate(attachment.MeshRenderer, t);

                activeAttachments.Add(newAttachmentObject);
                if (attachment.IsJumpTrail)
                {
                    // Jump trails go on the TransparentFX layer; every other attachment goes on
                    // the Player layer.
                    newAttachmentObject.layer = LayerMask.NameToLayer("TransparentFX");
                }
                else
                {
                    newAttachmentObject.layer = LayerMask.NameToLayer("Player");
                }
                newAttachmentObject.transform.localPosition = Vector3.zero;
                newAttachmentObject.transform.localRotation = Quaternion.identity;

                //add specific Player components
                if (attachment.RequiresCharShadow)
                {
                    newAttachmentObject.EnsureComponent<CharShadow>();
                }
                if (attachment.RequiresDrawBehind)
                {
                    newAttachmentObject.EnsureComponent<DrawBehind>().Refresh();
                }

                //setup renderer
                var renderer = newAttachmentObject.GetComponent<Renderer>();
                if (renderer != null)
                {
                    // Attachments never cast shadows, whatever their prefab says.
                    renderer.shadowCastingMode = ShadowCastingMode.Off;
                    PlayerCostume.ActivateRendererSettings(renderer, uiMode ? PlayerCostume.Mode.UI : PlayerCostume.Mode.Default);
                }
                if (OnAttachmentAdded != null)
                {
                    OnAttachmentAdded(attachment, newAttachmentObject);
                }
            }
        }

        /// <summary>
        /// Swaps out the lucky Mesh for one of the new costumes
        /// </summary>
        /// <param name="existingComponentMeshRenderer">reference to the original lucky mesh</param>
        /// <param name="newlySwappedMeshRenderer">reference to the new costume mesh, based on whichever is curretnly active</param>
        /// <param name="uiMode"></param>
        private void SwapAndRepairSkinnedMeshInstance(SkinnedMeshRenderer existingComponentMeshRenderer, SkinnedMeshRenderer newlySwappedMeshRenderer, bool uiMode)
        {
            // Hiding only turns the object off and keeps its mesh and materials; a later swap with
            // a mesh turns it back on.
            if (newlySwappedMeshRenderer == null)
            {
                // shut the mesh object off
                existingComponentMeshRenderer.gameObject.SetActive(false);
                return;
            }

            // This re-enables a part that an earlier empty costume had hidden.
            existingComponentMeshRenderer.gameObject.SetActive(true);

            // assign shared mesh
            existingComponentMeshRenderer.sharedMesh = newlySwappedMeshRenderer.sharedMesh;

            // ensure the bones array is correctly set up
            AnimationUtility.RepairPlayerSkinnedMesh(newlySwappedMeshRenderer, existingComponentMeshRenderer);

            //set out materials
            existingComponentMeshRenderer.sharedMaterials = newlySwappedMeshRenderer.sharedMaterials;

            //Apply renderer settings
            PlayerCostume.ActivateRendererSettings(existingComponentMeshRenderer, uiMode ? PlayerCostume.Mode.UI : PlayerCostume.Mode.Default);

            //refresh outline
            var outline = existingComponentMeshRenderer.GetComponent<DrawBehind>();
            // The outline is refreshed after the mesh and materials change, when the part has one.
            if (outline != null)
            {
                outline.Refresh();
            }
        }

        /// <summary>
        /// Costume changes from the manager are always applied in default mode, not UI mode.
        /// </summary>
        private void OnActiveCostumeChanged(PlayerCostume newcostume)
        {
            ApplyCostume(newcostume);
        }

        #endregion

        public delegate void OnAttachmentAddedDelegate(PlayerCostume.Attachment newAttachment, GameObject go);
    }

}
