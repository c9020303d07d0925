/*
 * Describes a player cosmetic as a ScriptableObject asset. It holds attachments, shop data,
 * default ownership, DLC and progress requirements, and reveal and notification flags stored in
 * the global blackboard under keys built from the asset name. UnlockStatus combines the DLC check
 * with the progress requirements, and ShouldHideCostume uses it to hide locked costumes that opt
 * in. Renderer settings are static and shared by every costume: callers store a defaults set and
 * an overrides set, and ActivateRendererSettings applies one of them to a renderer according to
 * the mode. Head and body subclasses add the skinned renderers for those slots.
 */
namespace Playful.SuperLucky.Player
{
    using System.Collections.Generic;
    using DownloadableContent;
    using Records;
    using UnityEngine;
    using UnityEngine.Rendering;
    using UnlockableContentManager = UnlockTracking.UnlockableContentManager;
    using SuperLuckyRecordManager = Records.SuperLuckyRecordManager;

    public class PlayerCostume : ScriptableObject
    {
        [System.Serializable]
        public struct Attachment
        {
            public string BoneName;
            public GameObject MeshRenderer;
            public bool RequiresCharShadow;
            public bool RequiresDrawBehind;
            public bool IsJumpTrail;

            [HideInInspector]
            public Material[] UIMaterialOverrides;

            public void SwitchMode(Mode mode)
            {
                if(MeshRenderer == null)
                {
                    return;
                }

                MeshRenderer meshRenderer = MeshRenderer.GetComponent<MeshRenderer>();

                if(meshRenderer == null)
                {
                    return;
                }

            }
        }

        /// <summary>
        /// In ActivateRendererSettings, Default applies the stored renderer defaults and UI applies
        /// the stored overrides.
        /// </summary>
        public enum Mode
        {
            Default,
            UI
        }

        [System.Serializable]
        public struct RendererSettings
        {
            public LightProbeUsage LightProbes;
            public ReflectionProbeUsage ReflectionProbes;
            public Transform AnchorOverride;
            public ShadowCastingMode ShadowCastingMode;
        }

        public Attachment[] Attachments;

        [Tooltip("In coins")]
        public int Price;

        public Texture2D PreviewImage;

        public string TitleTerm;

        public string FlavorTextTerm;

        public bool OwnedByDefault;

        /// <summary>
        /// Checked before Requirements in UnlockStatus.
        /// </summary>
        public DownloadableContentStateManager.DlcPackageId DlcUnlockedRequirement;

        // A list of requirements that need to be satisfied to unlock this cosmetic
        public List<Gameplay.GameProgress.GameProgressRequirement> Requirements;

        public PlayerCostume MatchingCostume;

        public int CostumeScrollOrder;

        [SerializeField]
        private bool _hideIfLocked;

        // If this is locked this string is displayed as the reason why
        public string SecretRequirementReasonTerm = string.Empty;

        public string DesiredReactionAnimationEvent = string.Empty;

        /// <summary>
        /// Static, so one pair of settings is shared by every costume asset and subclass rather
        /// than stored per asset.
        /// </summary>
        protected static RendererSettings _rendererDefaults;
        protected static RendererSettings _rendererOverrides;

        public bool HideIfLocked { get { return _hideIfLocked; } }

        /// <summary>
        /// Flags are keyed by the asset name; for example, an asset named X reads
        /// costume_shop_has_revealed_X. Renaming the asset leaves its stored flags under the old
        /// key.
        /// </summary>
        const string CostumeRevealIdFormat = "costume_shop_has_revealed_{0}";
        const string CostumeNotifyIdFormat = "costume_shop_has_notified_{0}";

        public bool GetHasBeenRevealed()
        {
            string uniqueFlagId = string.Format(CostumeRevealIdFormat, name);

            return SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue(uniqueFlagId);
        }

        public bool GetHasBeenNotified()
        {
            string uniqueFlagId = string.Format(CostumeNotifyIdFormat, name);

            return SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue(uniqueFlagId);
        }

        public void SetHasBeenRevealed(bool state, Component source)
        {
            string uniqueFlagId = string.Format(CostumeRevealIdFormat, name);

            SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(uniqueFlagId, state, source);
        }

        public void SetHasBeenNotified(bool state, Component source)
        {
            string uniqueFlagId = string.Format(CostumeNotifyIdFormat, name);

            SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(uniqueFlagId, state, source);
        }

        public bool GetShouldNotifyOnUnlock()
        {
            // True only for costumes not owned by default that have at least one requirement; a
            // null or empty list yields false.
            return !OwnedByDefault && Requirements != null && Requirements.Count > 0;
        }

        /// <summary>
        /// Evaluated on every read. The DLC status is returned as is unless it is Unlocked, in
        /// which case the progress requirements decide the result.
        /// </summary>
        public UnlockableContentManager.UnlockResult UnlockStatus
        {
            get
            {
                UnlockableContentManager.UnlockResult dlcResult = UnlockableContentManager.Instance.GetUnlockStatus(DlcUnlockedRequirement);

                if(dlcResult.Result == UnlockableContentManager.UnlockResultType.Unlocked)
                {
                    return UnlockableContentManager.Instance.GetUnlockStatus(Requirements);
                }

                return dlcResult;
            }
        }

        /// <summary>
        /// Hidden only when HideIfLocked is set and UnlockStatus is anything other than Unlocked.
        /// </summary>
        public bool ShouldHideCostume
        {
            get
            {
                if(!HideIfLocked)
                {
                    return false;
                }

                return UnlockStatus.Result != UnlockableContentManager.UnlockResultType.Unlocked;
            }
        }

        /// <summary>
        /// Forwards the mode to each attachment; Attachments must not be null here.
        /// </summary>
        public virtual void SwitchMode(Mode mode)
        {
            for(int i = 0; i < Attachments.Length; ++i)
            {
                Attachments[i].SwitchMode(mode);
            }
        }

        public static void SetMeshRendererDefaults(RendererSettings rendererDefaults)
        {
            _rendererDefaults = rendererDefaults;
        }

        /// <summary>
        /// Replaces just the anchor and keeps the other three stored default settings.
        /// </summary>
        public static void SetMeshRendererDefaultAnchorOverride(Transform anchor)
        {
            RendererSettings rendererDefaults = _rendererDefaults;

            rendererDefaults.AnchorOverride = anchor;

            _rendererDefaults = rendererDefaults;
        }

        public static void SetMeshRendererOverrides(RendererSettings rendererOverrides)
        {
            _rendererOverrides = rendererOverrides;
        }

        public static void ActivateRendererSettings(Renderer renderer, Mode mode)
        {
            // All four fields are copied, so a set never stored through the setters is applied
            // with the struct's default values.
            RendererSettings settings = mode == Mode.Default ? _rendererDefaults : _rendererOverrides;

            renderer.lightProbeUsage = settings.LightProbes;
            renderer.reflectionProbeUsage = settings.ReflectionProbes;
            renderer.probeAnchor = settings.AnchorOverride;
            renderer.shadowCastingMode = settings.ShadowCastingMode;
        }
    }

    /// <summary>
    /// Asset type for body-slot costumes, creatable from the Player/PlayerCostumeBody menu. Each of
    /// its three skinned renderers pairs with a UI material override array that starts empty.
    /// </summary>
    [CreateAssetMenu(fileName = "PlayerCostumeBody", menuName = "Player/PlayerCostumeBody", order = 0)]
    public class PlayerCostumeBody : PlayerCostume
    {
        public SkinnedMeshRenderer Body;
        public SkinnedMeshRenderer Feet;
        public SkinnedMeshRenderer Cape;

        [HideInInspector]
        public Material[] UIMaterialOverridesBody = new Material[0];

        [HideInInspector]
        public Material[] UIMaterialOverridesFeet = new Material[0];

        [HideInInspector]
        public Material[] UIMaterialOverridesCape = new Material[0];

        /// <summary>
        /// Base attachments are switched first, then the body, feet and cape pieces, each returning
        /// early when its renderer is unassigned.
        /// </summary>
        public override void SwitchMode(Mode mode)
        {
            base.SwitchMode(mode);

            SwitchPieceMode(mode, Body, UIMaterialOverridesBody);
            SwitchPieceMode(mode, Feet, UIMaterialOverridesFeet);
            SwitchPieceMode(mode, Cape, UIMaterialOverridesCape);
        }

        private void SwitchPieceMode(Mode mode, SkinnedMeshRenderer renderer, Material[] overrides)
        {
            if(renderer == null)
            {
                return;
            }

        }
    }

    [CreateAssetMenu(fileName = "PlayerCostumeHead", menuName = "Player/PlayerCostumeHead", order = 0)]
    public class PlayerCostumeHead : PlayerCostume
    {
        public SkinnedMeshRenderer Head;

        // Allows for a UI instance to be substituted for the face
        [HideInInspector]
        public Material[] UIMaterialOverrides;

        public override void SwitchMode(Mode mode)
        {
            base.SwitchMode(mode);

            if(Head == null)
            {
                return;
            }
        }
    }
}
