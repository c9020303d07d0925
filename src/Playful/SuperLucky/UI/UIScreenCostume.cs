/*
 * Runs the costume screen, where the player picks a head and a body costume, previews them on the
 * live player model, buys them with coins or opens a store page, and leaves with the choice
 * applied or reverted. A shared trigger calls Show, which starts ShowRoutine. ShowRoutine locks
 * the player, fades out, swaps render, fog, sun and coin-display state, fills the two scroll views
 * and warps the player onto the model anchor. HideRoutine undoes these steps and then applies or
 * restores the costumes. _activeTransition keeps Show and Hide from overlapping, and
 * PlayerCostumeManager events release the waits in the hide and equip routines.
 */
using Cinemachine;
using I2.Loc;
using InControl;
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.Audio;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.DownloadableContent;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.PostProcess;
using Playful.SuperLucky.Player;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.UI;
using Playful.SuperLucky.Ui.Costume;
using Playful.SuperLucky.Ui.Text;
using Playful.SuperLucky.UnlockTracking;
using Playful.Unity.Audio;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.Ui
{
  /// <summary>
  /// Reachable through the static Instance; state kept across frames is either reset at the start
  /// of Show or restored at the end of HideRoutine.
  /// </summary>
  public class UIScreenCostume : MonoBehaviour
  {
    /// <summary>
    /// Term shown on the unlock banner, set once before the reveal loop starts.
    /// </summary>
    public static readonly string NewCostumeLocTerm = "New_Costume_Flavor";
    public static int PaperDollAASamples = 8;
    private const string DialogCancel = "TitleScreen_Cancel";
    private const string DialogConfirm = "generic_confirm";
    private const string DialogPurchaseWarning = "costumescreen_confirm_purchase";
    /// <summary>
    /// Shared trigger that CheckCostumesForNotification sends once per call, and only when at least
    /// one body costume was newly flagged as notified.
    /// </summary>
    public const string HasNewCostumeTriggerName = "has_new_costumes";
    /// <summary>
    /// DoingRevealSequence makes Update ignore all input until CostumeRevealRoutine sets Idle;
    /// ChangingLeftRightSelect stops held horizontal input from stepping again until
    /// UpdateCostumeSelected resets it to Idle.
    /// </summary>
    private UIScreenCostume.State _currentState;
    [SerializeField]
    private GameObject _modelAchor;
    [SerializeField]
    [Tooltip("Degrees per second")]
    private float _modelRotationSpeed;
    [SerializeField]
    private Canvas _screenCanvas;
    [SerializeField]
    [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
    private string _showScreenOnTrigger;
    [SerializeField]
    private UiPlayerCoinDisplay _coinDisplay;
    [SerializeField]
    private CostumeScrollView _scrollViewTop;
    [SerializeField]
    private Animator _selectorTop;
    [SerializeField]
    private CostumeScrollView _scrollViewBottom;
    [SerializeField]
    private Animator _selectorBottom;
    [SerializeField]
    private Animator _costumeUnlock;
    [SerializeField]
    private Vector3 _dialogCameraOverrideOffset;
    [SerializeField]
    private RawImage _paperDollRender;
    [SerializeField]
    private RawImage _paperDollOutline;
    [SerializeField]
    private UnityEngine.Camera _paperDollCamera;
    [SerializeField]
    private Localize _textTitle;
    [SerializeField]
    private Localize _textFlavor;
    [SerializeField]
    private UIActionBar _actionBar;
    [SerializeField]
    private string _dlcRequiredTerm;
    [SerializeField]
    private string _gameProgressRequiredTerm;
    /// <summary>
    /// Seconds for the ease-in-out Cinemachine blend that NewCostumeEquippedRoutine installs as the
    /// default blend while it runs.
    /// </summary>
    private const float _outroCamBlendTime = 0.6f;
    /// <summary>
    /// Set true only at the end of ShowRoutine and false near the end of HideRoutine, so it is
    /// false during the fade-in and after the fade-out.
    /// </summary>
    private bool _visible;
    /// <summary>
    /// True from Hide until the next Show; while it is set, a Confirm press in Update cuts short
    /// HideRoutine's wait for the reaction animation.
    /// </summary>
    private bool _hiding;
    /// <summary>
    /// Non-null while ShowRoutine or HideRoutine runs; Show and Hide return early while it is set,
    /// and Update skips navigation and confirm handling.
    /// </summary>
    private Coroutine _activeTransition;
    /// <summary>
    /// Player position before the warp to the model anchor; HideRoutine warps back to it.
    /// </summary>
    private Vector3 _prevPlayerPosition;
    private Quaternion _prevPlayerRotation;
    /// <summary>
    /// Coin display that ShowRoutine swapped out and HideRoutine swaps back; null when no swap
    /// happened.
    /// </summary>
    private UiPlayerCoinDisplay _prevCoinDisplay;
    /// <summary>
    /// True while the top (head) row is active; it decides which scroll view _activeScrollView
    /// points to and which row's text UpdatePreview rewrites.
    /// </summary>
    private bool _isSelectingHead;
    private CostumeScrollView _activeScrollView;
    private PlayerCostumeSwapper _playerCostumeSwapper;
    private Vector3 _uiSoundPosition;
    /// <summary>
    /// Costumes worn when the screen opened; used as the fallback when a selection cannot be
    /// previewed, and reapplied when leaving without applying.
    /// </summary>
    private PlayerCostume _origCostumeHead;
    private PlayerCostume _origCostumeBody;
    /// <summary>
    /// Costumes actually shown on the model, written by UpdatePreview; HideRoutine activates these
    /// when applying changes.
    /// </summary>
    private PlayerCostume _previewCostumeHead;
    private PlayerCostume _previewCostumeBody;
    private TMP_Text _costumeUnlockText;
    private Localize _costumeUnlockLocalize;
    private TextShaderSwapper _costumeUnlockTextShaderSwapper;
    private const string _costumeStallTag = "CostumeStall";
    /// <summary>
    /// Set when a purchase is confirmed and cleared by OnPurchaseComplete; while it is set, Update
    /// ignores Confirm and Select.
    /// </summary>
    private bool _purchasing;
    [SerializeField]
    private PlayerCostume.RendererSettings _rendererDefaults;
    [SerializeField]
    private PlayerCostume.RendererSettings _rendererOverrides;
    [SerializeField]
    private GlobalFogControl _fogControlOverride;
    [Header("Unlock Reveal FX")]
    [SerializeField]
    [Tooltip("Called each time we begin scrolling to the costume to reveal")]
    private string _soundOnCostumeRevealScrollBegin;
    [SerializeField]
    [Tooltip("Called when the costume discovery anim is played")]
    private string _soundOnCostumeRevealDiscover;
    [SerializeField]
    [Tooltip("Called when the costume is changed, after the unlock finishes.")]
    private string _soundOnCostumeRevealCostumeChange;
    /// <summary>
    /// Created in Show and destroyed in ReleaseInput; Update returns at once while it is null.
    /// </summary>
    private UIScreenCostume.Actions _actions;
    private bool _wasGamepadLastDeviceUsed;
    /// <summary>
    /// Once set, UpdatePreview lets an unlocked but unowned costume be worn on the model as a
    /// preview instead of falling back to the original.
    /// </summary>
    private bool _isPreviewPressed;
    /// <summary>
    /// Set by the reaction-complete event or by a Confirm press during hide; HideRoutine waits on
    /// it after triggering the reaction animation.
    /// </summary>
    private bool _isReactComplete;
    /// <summary>
    /// Set by the equip-complete event; NewCostumeEquippedRoutine waits on it before handing
    /// control back.
    /// </summary>
    private bool _isEquipComplete;
    /// <summary>
    /// Passed to CheckMainCostumeStatus after each completed purchase to decide whether to request
    /// an achievement.
    /// </summary>
    public PlayerCostume[] MainCostumes;
    /// <summary>
    /// Used as a stack: CheckCostumesForReveal sorts it so the lowest bottom-row index is last, and
    /// CostumeRevealRoutine pops from the end.
    /// </summary>
    private List<PlayerCostume> _costumesToReveal = new List<PlayerCostume>();
    private RenderTexture _paperDollRenderTexture;
    /// <summary>
    /// Paper doll camera position captured once in Awake; ShowRoutine offsets from it rather than
    /// from the current position, so repeated visits do not add up shifts.
    /// </summary>
    private Vector3 _origPaperDollCameraPosAtRefAspectRatio;
    /// <summary>
    /// Aspect ratio the paper doll camera and flavor text layout are measured against; other screen
    /// shapes are scaled or offset relative to it.
    /// </summary>
    private const float ReferenceAspectRatio = 2.3888888f;
    private const float OrigWidthFlavorText = 980f;
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one used.
    /// </summary>
    public static UIScreenCostume Instance;
    private GlobalFogControl _prevFogControl;
    /// <summary>
    /// True from Show until ShowRoutine finishes or gives up; Update ignores input while it is set.
    /// </summary>
    private bool _isInitializing;
    private ShadowQuality _prevShadowQuality;
    private ShadowResolution _prevShadowResolution;
    private int _prevPixelLightCount;
    [SerializeField]
    private SunLight _sunLightOverride;
    private SunLight _prevSunLight;
    [SerializeField]
    private string _soundScreenOpen = "COSTUMESHOP_UI_SCREEN_OPEN_PLAY";
    [SerializeField]
    private string _soundScreenClose = "COSTUMESHOP_UI_SCREEN_CLOSE_PLAY";
    [SerializeField]
    private string _soundSelectionFailed = "COSTUMESHOP_UI_SELECTION_FAIL_PLAY";
    [SerializeField]
    private string _soundSelectionSuccess = "COSTUMESHOP_UI_SELECTION_SUCCESS_PLAY";
    [SerializeField]
    private string _soundSelectionConfirm = "CostumeShop_UI_PurchaseConfirm_Play";
    [SerializeField]
    private string _soundScrollItem = "COSTUMESHOP_UI_SCROLL_PLAY";
    [SerializeField]
    private string _soundToggleTopBottomSelection = "COSTUMESHOP_UI_SCROLL_PLAY";
    [SerializeField]
    private string _costumeChangedEffect = "Particles/FX_ENV/fx_reveal_pickup";
    [SerializeField]
    private string _defaultReactionEvent = "CostumeReactionDefault";
    [SerializeField]
    private string _costumeEquippedEvent = "CostumeEquipped";
    private bool _prevDisableDepthPrepass;
    /// <summary>
    /// Scene lights that ApplyRenderSettingOverrides turned off, kept so
    /// RevertRenderSettingOverrides re-enables exactly these.
    /// </summary>
    private Light[] _activeLights = new Light[0];
    /// <summary>
    /// Lights under this screen, collected in Start; the render overrides never disable them.
    /// </summary>
    private HashSet<Light> _childLights = new HashSet<Light>();
    /// <summary>
    /// Anchor rotation captured in Awake; Show restores it so turns made with the Rotate action do
    /// not carry over between visits.
    /// </summary>
    private Quaternion _modelAchorOrigRotation;

    /// <summary>
    /// Body costumes newly flagged as notified in the latest CheckCostumesForNotification call;
    /// each call replaces it with a new set.
    /// </summary>
    public HashSet<PlayerCostumeBody> NewCostumes { get; private set; }

    /// <summary>
    /// Each unlocked, notify-on-unlock body costume that is not yet notified gets flagged as
    /// notified and added to NewCostumes. If any were found, the trigger is sent once. A second
    /// call with no new unlocks sends nothing and leaves NewCostumes empty.
    /// </summary>
    private void CheckCostumesForNotification()
    {
      PlayerCostume[] availableBodyCostumes = PlayerCostumeManager.Instance.AvailableBodyCostumes;
      bool foundNewCostume = false;
      this.NewCostumes = new HashSet<PlayerCostumeBody>();
      for (int index = 0; index < availableBodyCostumes.Length; ++index)
      {
        PlayerCostume playerCostume = availableBodyCostumes[index];
        // Null entries in the available list are skipped rather than failing.
        if (!((Object) playerCostume == (Object) null) && playerCostume.GetShouldNotifyOnUnlock() && playerCostume.UnlockStatus.Result == UnlockableContentManager.UnlockResultType.Unlocked)
        {
          if (!playerCostume.GetHasBeenNotified())
          {
            foundNewCostume = true;
            playerCostume.SetHasBeenNotified(true, this);
            this.NewCostumes.Add((PlayerCostumeBody) playerCostume);
          }
        }
      }
      if (!foundNewCostume)
        return;
      Playful.Unity.Events.SharedTrigger.Send(UIScreenCostume.HasNewCostumeTriggerName, this.gameObject, ClockworkTriggerType.Manual);
    }

    /// <summary>
    /// Appends every unlocked, notify-on-unlock body costume not yet revealed, then sorts the list
    /// by descending bottom-row index. Example: costumes at indices 2, 7 and 4 sort to [7, 4, 2],
    /// and CostumeRevealRoutine pops from the end, so they are revealed as 2, 4, 7.
    /// </summary>
    private void CheckCostumesForReveal()
    {
      foreach (PlayerCostume availableBodyCostume in PlayerCostumeManager.Instance.AvailableBodyCostumes)
      {
        if (!((Object) availableBodyCostume == (Object) null) && availableBodyCostume.GetShouldNotifyOnUnlock() && availableBodyCostume.UnlockStatus.Result == UnlockableContentManager.UnlockResultType.Unlocked && !availableBodyCostume.GetHasBeenRevealed())
          this._costumesToReveal.Add(availableBodyCostume);
      }
      this._costumesToReveal.Sort((System.Comparison<PlayerCostume>) ((a, b) => this._scrollViewBottom.GetCostumeIndex(b).CompareTo(this._scrollViewBottom.GetCostumeIndex(a))));
    }

    /// <summary>
    /// Opens the screen. It claims input focus, builds the action set and listens for input type
    /// changes on both it and the shared UI actions, then starts ShowRoutine. ReleaseInput undoes
    /// the input part. Returns at once when already visible or mid-transition, so repeated triggers
    /// do nothing.
    /// </summary>
    private void Show()
    {
      if (this._visible || this._activeTransition != null)
        return;
      // Reset on each visit so the hide and equip routines do not see completion flags left over
      // from a previous visit.
      this._hiding = this._isReactComplete = this._isEquipComplete = false;
      GlobalInputManager.AddListener((MonoBehaviour) this);
      // Blocks the show-menu input while this screen owns input; ReleaseInput clears it.
      UIInputManager.DisableShowMenu = true;
      this._wasGamepadLastDeviceUsed = PlayerInputManager.WasGamepadLastDeviceUsed;
      this._actions = new UIScreenCostume.Actions();
      this._actions.Initialize();
      this._actions.OnLastInputTypeChanged += new System.Action<BindingSourceType>(this.InputTypeChanged);
      UIInputManager.GetActions().OnLastInputTypeChanged += new System.Action<BindingSourceType>(this.InputTypeChanged);
      // Blocks Update until ShowRoutine has filled the scroll views and previews.
      this._isInitializing = true;
      // Runs on the static coroutine host because Start and HideRoutine leave this GameObject
      // inactive between visits, and an inactive object cannot run its own coroutines.
      this._activeTransition = StaticCoroutine.Do(this.ShowRoutine());
      if ((Object) this._textFlavor != (Object) null)
      {
        RectTransform flavorRect = this._textFlavor.GetComponent<RectTransform>();
        float screenAspect = (float) Screen.width / (float) Screen.height;
        // This scales the flavor text width in proportion to the screen aspect relative to the
        // reference aspect of about 2.389. For example, a 16:9 screen (about 1.778) gives a
        // factor of about 0.744, so the width becomes about 729 of the original 980.
        float aspectScale = screenAspect / UIScreenCostume.ReferenceAspectRatio;
        float x = UIScreenCostume.OrigWidthFlavorText * aspectScale;
        flavorRect.sizeDelta = new Vector2(x, flavorRect.sizeDelta.y);
      }
      // Anchor rotation is reset only when an anchor is assigned.
      if (!((Object) this._modelAchor != (Object) null))
        return;
      this._modelAchor.transform.rotation = this._modelAchorOrigRotation;
    }

    /// <summary>
    /// Plays the unlock reveal for each queued costume while registered as an active cutscene,
    /// which also holds off CheckForCostumeRoutine. Each costume takes about 2.5 s: it is selected
    /// in both rows, then 0.7 s later the banner and discover animations play. After 0.8 s more it
    /// is put on the model, both halves are marked revealed and the cells are refreshed, followed
    /// by a 1 s pause.
    /// </summary>
    private IEnumerator CostumeRevealRoutine()
    {
      UIScreenCostume uiScreenCostume = this;
      CutsceneSequence.AddActiveCutscene(uiScreenCostume);
      PlayerController player = PlayerController.Instance;
      if ((Object) player == (Object) null)
      {
        UnityEngine.Debug.LogError((object) "Can't run UIScreenCostume.CostumeRevealRoutine: No player!");
      }
      else
      {
        PlayerVisualController visuals = player.VisualController;
        if ((Object) visuals == (Object) null)
        {
          UnityEngine.Debug.LogError((object) "Can't run UIScreenCostume.CostumeRevealRoutine: player has no visuals!");
        }
        else
        {
          // Short pause after the screen fades in, before the first costume scrolls into view.
          yield return new WaitForSeconds(0.25f);
          uiScreenCostume._costumeUnlockText.GetComponent<TMP_Text>().font = null;
          // The banner term is set once for the whole sequence; SetVerticesDirty and UpdateTexts
          // make the text mesh and shader pick up the new term.
          uiScreenCostume._costumeUnlockLocalize.SetTerm(UIScreenCostume.NewCostumeLocTerm, (string) null);
          uiScreenCostume._costumeUnlockText.SetVerticesDirty();
          uiScreenCostume._costumeUnlockTextShaderSwapper.UpdateTexts();
          while (uiScreenCostume._costumesToReveal.Count > 0)
          {
            // Pops from the end, which after CheckCostumesForReveal's sort is the lowest
            // bottom-row index still queued.
            PlayerCostume playerCostume = uiScreenCostume._costumesToReveal[uiScreenCostume._costumesToReveal.Count - 1];
            uiScreenCostume._costumesToReveal.RemoveAt(uiScreenCostume._costumesToReveal.Count - 1);
            // Lets UpdatePreview put revealed costumes on the model even when the player does not
            // own them.
            uiScreenCostume._isPreviewPressed = true;
            // The matching head is selected first so both rows land on the set together.
            if ((UnityEngine.Object) playerCostume.MatchingCostume != (UnityEngine.Object) null)
              uiScreenCostume._scrollViewTop.MoveSelection(playerCostume.MatchingCostume);
            PlayfulAudio.PostEvent(uiScreenCostume._soundOnCostumeRevealScrollBegin);
            uiScreenCostume._scrollViewBottom.MoveSelection(playerCostume);
            yield return new WaitForSeconds(0.7f);
            uiScreenCostume._costumeUnlock.SetBool("Display", true);
            CostumeScrollViewCell bottomCell = uiScreenCostume._scrollViewBottom.GetCellAtDataIndex(uiScreenCostume._scrollViewBottom.GetCostumeIndex(playerCostume)) as CostumeScrollViewCell;
            if ((UnityEngine.Object) bottomCell != (UnityEngine.Object) null)
              bottomCell.PlayDiscoverAnimation();
            CostumeScrollViewCell topCell = uiScreenCostume._scrollViewTop.GetCellAtDataIndex(uiScreenCostume._scrollViewTop.GetCostumeIndex(playerCostume.MatchingCostume)) as CostumeScrollViewCell;
            if ((UnityEngine.Object) topCell != (UnityEngine.Object) null)
              topCell.PlayDiscoverAnimation();
            PlayfulAudio.PostEvent(uiScreenCostume._soundOnCostumeRevealDiscover);
            yield return new WaitForSeconds(0.8f);
            PlayfulAudio.PostEvent(uiScreenCostume._soundOnCostumeRevealCostumeChange);
            visuals.SetAnimTrigger(uiScreenCostume._defaultReactionEvent);
            // force skips the active-row check, so text and model update for both halves whichever
            // row is selected.
            uiScreenCostume.UpdatePreview(playerCostume, true);
            if ((UnityEngine.Object) playerCostume.MatchingCostume != (UnityEngine.Object) null)
              uiScreenCostume.UpdatePreview(playerCostume.MatchingCostume, true);
            playerCostume.SetHasBeenRevealed(true, uiScreenCostume);
            if ((UnityEngine.Object) playerCostume.MatchingCostume != (UnityEngine.Object) null)
              playerCostume.MatchingCostume.SetHasBeenRevealed(true, uiScreenCostume);
            // Writes the new unlock state into the stored cell data and redraws the visible cell,
            // so it shows the costume as revealed.
            if ((UnityEngine.Object) bottomCell != (UnityEngine.Object) null)
              uiScreenCostume._scrollViewBottom.ModifyCellDataSilent(bottomCell.DataIndex, (System.Func<CostumeCellDto, CostumeCellDto>) (data =>
              {
                data.CurrentState = uiScreenCostume._scrollViewBottom.GetUnlockState(playerCostume);
                bottomCell.UpdateContent(data);
                return data;
              }));
            if ((UnityEngine.Object) topCell != (UnityEngine.Object) null)
              uiScreenCostume._scrollViewTop.ModifyCellDataSilent(topCell.DataIndex, (System.Func<CostumeCellDto, CostumeCellDto>) (data =>
              {
                data.CurrentState = uiScreenCostume._scrollViewBottom.GetUnlockState(playerCostume);
                topCell.UpdateContent(data);
                return data;
              }));
            yield return new WaitForSeconds(1f);
          }
          // Banner hidden once the queue is empty; setting Idle here re-enables input in Update.
          uiScreenCostume._costumeUnlock.SetBool("Display", false);
          uiScreenCostume._currentState = UIScreenCostume.State.Idle;
          CutsceneSequence.RemoveActiveCutscene(uiScreenCostume);
          yield return new WaitForSeconds(1f);
          // Clears completion flags that the reaction and equip events fired during the reveal may
          // have set, so a later hide waits for its own reaction.
          uiScreenCostume._isEquipComplete = uiScreenCostume._isReactComplete = false;
        }
      }
    }

    /// <summary>
    /// After an applying hide, plays the change effect, the equip animation and a look-at-camera
    /// routine while the player holds a control override. Cinemachine's default blend is swapped
    /// for a 0.6 s ease-in-out, and the routine waits for that blend to finish. It then waits for
    /// the equip-complete event plus 0.4 s. Finally it restores the blend, releases the control
    /// override and removes the position lock from ShowRoutine, which HideRoutine leaves in place
    /// on this path.
    /// </summary>
    private IEnumerator NewCostumeEquippedRoutine()
    {
      UIScreenCostume uiScreenCostume = this;
      PlayerController player = PlayerController.Instance;
      if (!((Object) player == (Object) null) && !((Object) player.VisualController == (Object) null))
      {
        if (!string.IsNullOrEmpty(uiScreenCostume._costumeChangedEffect))
          EffectUtil.PlayEffect((Component) player, uiScreenCostume._costumeChangedEffect, false, false);
        player.VisualController.SetAnimTrigger(uiScreenCostume._costumeEquippedEvent);
        StaticCoroutine.Do(TrinketRewardManager.MakePlayerLookAtCameraRoutine());
        player.AddControlOverride((MonoBehaviour) uiScreenCostume);
        CinemachineBrain cinemachineBrain = CameraManager.Instance.CinemachineBrain;
        CinemachineBlendDefinition previousDefaultBlend = cinemachineBrain.m_DefaultBlend;
        cinemachineBrain.m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, UIScreenCostume._outroCamBlendTime);
        // One frame before polling IsBlending, so a camera change made during hide has a chance to
        // start its blend first.
        yield return null;
        yield return new WaitWhile((System.Func<bool>) (() => cinemachineBrain.IsBlending));
        Effect.Play("TimelineQuestComplete", player.transform, player.transform.position, true, false, false);
        while (!uiScreenCostume._isEquipComplete)
          yield return null;
        yield return new WaitForSeconds(0.4f);
        cinemachineBrain.m_DefaultBlend = previousDefaultBlend;
        player.RemoveControlOverride((MonoBehaviour) uiScreenCostume);
        player.RemovePositionLock(uiScreenCostume);
        TrinketRewardManager.StopPlayerLookAtCameraRoutine = true;
      }
    }

    /// <summary>
    /// applyChanges keeps the previewed costumes; otherwise the originals are restored. Ignored
    /// when not visible or while a transition runs, so it cannot overlap ShowRoutine.
    /// </summary>
    public void Hide(bool applyChanges, bool isForcedSceneChange = false)
    {
      if (!this._visible || this._activeTransition != null)
        return;
      this._hiding = true;
      this._activeTransition = StaticCoroutine.Do(this.HideRoutine(applyChanges, isForcedSceneChange));
    }

    /// <summary>
    /// Awake runs before Start deactivates the object, so these subscriptions stay live between
    /// visits and the closed screen still hears scene loads and entitlement changes. It also caches
    /// the unlock banner's text parts and captures the anchor rotation and paper doll camera
    /// position that later visits restore or offset from.
    /// </summary>
    private void Awake()
    {
      UIScreenCostume.Instance = this;
      DownloadableContentStateManager.OnEntitlementsChanged += new DownloadableContentStateManager.OnEntitlementsChangedDelegate(this.UpdateCostumeUnlockState);
      GameConfiguration.OnAllScenesLoaded += new GameConfiguration.OnAllScenesLoadedDelegate(this.RegisterEventListener);
      PlayerCostumeManager.OnCostumeReactionComplete += new PlayerCostumeManager.OnCostumeReactionCompleteDelegate(this.OnCostumeReactComplete);
      PlayerCostumeManager.OnCostumeEquipComplete += new PlayerCostumeManager.OnCostumeEquipCompleteDelegate(this.OnCostumeEquipComplete);
      PlayerCostume.SetMeshRendererDefaults(this._rendererDefaults);
      PlayerCostume.SetMeshRendererOverrides(this._rendererOverrides);
      this._costumeUnlockText = this._costumeUnlock.GetComponentInChildren<TMP_Text>();
      this._costumeUnlockLocalize = this._costumeUnlock.GetComponentInChildren<Localize>();
      this._costumeUnlockTextShaderSwapper = this._costumeUnlock.GetComponentInChildren<TextShaderSwapper>();
      if ((UnityEngine.Object) this._modelAchor != (UnityEngine.Object) null)
        this._modelAchorOrigRotation = this._modelAchor.transform.rotation;
      if (!((UnityEngine.Object) this._paperDollCamera != (UnityEngine.Object) null))
        return;
      this._origPaperDollCameraPosAtRefAspectRatio = this._paperDollCamera.transform.localPosition;
    }

    /// <summary>
    /// Removes the handlers Awake added; a delegate built from the same instance method compares
    /// equal, so each removal matches its subscription.
    /// </summary>
    private void OnDestroy()
    {
      DownloadableContentStateManager.OnEntitlementsChanged -= new DownloadableContentStateManager.OnEntitlementsChangedDelegate(this.UpdateCostumeUnlockState);
      GameConfiguration.OnAllScenesLoaded -= new GameConfiguration.OnAllScenesLoadedDelegate(this.RegisterEventListener);
      PlayerCostumeManager.OnCostumeReactionComplete -= new PlayerCostumeManager.OnCostumeReactionCompleteDelegate(this.OnCostumeReactComplete);
      PlayerCostumeManager.OnCostumeEquipComplete -= new PlayerCostumeManager.OnCostumeEquipCompleteDelegate(this.OnCostumeEquipComplete);
    }

    private void OnCostumeEquipComplete() => this._isEquipComplete = true;

    private void OnCostumeReactComplete() => this._isReactComplete = true;

    /// <summary>
    /// Runs once all scenes are loaded; the new-costume notification check only starts where a
    /// HubDoorsManager exists.
    /// </summary>
    private void RegisterEventListener()
    {
      if (!string.IsNullOrEmpty(this._showScreenOnTrigger))
        Playful.Unity.Events.SharedTrigger.Listen((Behaviour) this, new System.Action(this.Show), this._showScreenOnTrigger, -1f);
      if (!((UnityEngine.Object) HubDoorsManager.Instance != (UnityEngine.Object) null))
        return;
      StaticCoroutine.Do(this.CheckForCostumeRoutine());
    }

    /// <summary>
    /// Waits for one second of frames with no active cutscene, restarting the countdown on any
    /// frame that has one, then runs the notification check. If the HubDoorsManager goes away
    /// meanwhile, it stops without checking. Example: a 3 s cutscene starting 0.4 s in pushes the
    /// check to about 1 s after that cutscene ends.
    /// </summary>
    private IEnumerator CheckForCostumeRoutine()
    {
      float delayRemaining = 1f;
      while ((double) delayRemaining > 0.0)
      {
        if (!((UnityEngine.Object) HubDoorsManager.Instance != (UnityEngine.Object) null))
          yield break;
        delayRemaining -= Time.deltaTime;
        if (CutsceneSequence.HasActiveCutscene)
          delayRemaining = 1f;
        yield return null;
      }
      this.CheckCostumesForNotification();
    }

    /// <summary>
    /// Entitlement changes can lock or unlock costumes; rows and previews are refreshed only while
    /// the screen is open or in transition, since ShowRoutine refills them on the next visit.
    /// </summary>
    private void UpdateCostumeUnlockState()
    {
      if (!this._visible && this._activeTransition == null)
        return;
      this._scrollViewTop.RefreshData();
      this.UpdatePreview(this._scrollViewTop.SelectedCostume);
      this._scrollViewBottom.RefreshData();
      this.UpdatePreview(this._scrollViewBottom.SelectedCostume);
    }

    /// <summary>
    /// Collects the screen's own lights while the object is still active, then deactivates it until
    /// ShowRoutine turns it back on.
    /// </summary>
    private void Start()
    {
      this._childLights.UnionWith((IEnumerable<Light>) this.GetComponentsInChildren<Light>());
      this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Brings the screen in behind a fade and gives up, releasing input, when there is no player or
    /// flat screen camera. The order matters: the rows must be filled before CheckCostumesForReveal
    /// sorts by row index. The player is warped only after the fade is down, and _visible is set
    /// only after the fade lifts, so input waits for the screen to be fully shown.
    /// </summary>
    private IEnumerator ShowRoutine()
    {
      UIScreenCostume uiScreenCostume = this;
      PlayerController pc = PlayerController.Instance;
      FramingCamera flatScreenCamera = CameraManager.Instance.GetFlatScreenCamera();
      if ((UnityEngine.Object) pc == (UnityEngine.Object) null || (UnityEngine.Object) flatScreenCamera == (UnityEngine.Object) null)
      {
        uiScreenCostume._activeTransition = null;
        uiScreenCostume._isInitializing = false;
        uiScreenCostume.ReleaseInput();
      }
      else
      {
        // All screen sounds are posted at this captured listener position.
        uiScreenCostume._uiSoundPosition = flatScreenCamera.MyListener.transform.position;
        uiScreenCostume._playerCostumeSwapper = pc.GetComponent<PlayerCostumeSwapper>();
        uiScreenCostume._origCostumeHead = PlayerCostumeManager.Instance.ActiveCostumeHead;
        uiScreenCostume._origCostumeBody = PlayerCostumeManager.Instance.ActiveCostumeBody;
        uiScreenCostume._prevPlayerPosition = pc.transform.position;
        uiScreenCostume._prevPlayerRotation = pc.transform.rotation;
        // This position lock stays until HideRoutine or NewCostumeEquippedRoutine removes it.
        pc.AddPositionLock(uiScreenCostume);
        PlayfulAudio.PostEventAt(uiScreenCostume._soundScreenOpen, uiScreenCostume._uiSoundPosition);
        // The warp and the render, camera and HUD changes below happen while the view is faded
        // out.
        yield return GlobalFadeController.RequestFadeOut(uiScreenCostume);
        uiScreenCostume.gameObject.SetActive(true);
        if ((UnityEngine.Object) FlatscreenHUDCamera.Instance != (UnityEngine.Object) null)
          FlatscreenHUDCamera.Instance.AddHideHudLock(uiScreenCostume);
        if ((UnityEngine.Object) CameraManager.Instance != (UnityEngine.Object) null)
          CameraManager.Instance.DisableMainCamera(false);
        if ((UnityEngine.Object) CharShadowRenderer.Instance != (UnityEngine.Object) null)
          CharShadowRenderer.Instance.enabled = false;
        // Unloads unused assets and collects garbage while faded; HideRoutine does the same on the
        // way out.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        uiScreenCostume.ApplyRenderSettingOverrides();
        if ((UnityEngine.Object) uiScreenCostume._paperDollCamera != (UnityEngine.Object) null)
        {
          // Shifts the paper doll camera sideways by how far its aspect falls short of the
          // reference. Example: a 16:9 camera (about 1.778) with orthographic size 5 gives (2.389
          // - 1.778) * 5 ≈ 3.06 added to x; at the reference aspect the offset is 0.
          float offset = (UIScreenCostume.ReferenceAspectRatio - uiScreenCostume._paperDollCamera.aspect) * uiScreenCostume._paperDollCamera.orthographicSize;
          Vector3 localPosition = uiScreenCostume._origPaperDollCameraPosAtRefAspectRatio;
          localPosition.x += offset;
          uiScreenCostume._paperDollCamera.transform.localPosition = localPosition;
        }
        PlayerCostume headCostume = uiScreenCostume._origCostumeHead;
        PlayerCostume bodyCostume = uiScreenCostume._origCostumeBody;
        // Each row is filled and then set to the worn costume, so browsing starts on what the
        // player has on.
        uiScreenCostume._scrollViewTop.UpdateData(PlayerCostumeManager.Instance.AvailableHeadCostumes);
        uiScreenCostume._scrollViewTop.SelectedCostume = headCostume;
        uiScreenCostume._scrollViewBottom.UpdateData(PlayerCostumeManager.Instance.AvailableBodyCostumes);
        uiScreenCostume._scrollViewBottom.SelectedCostume = bodyCostume;
        uiScreenCostume.CheckCostumesForReveal();
        uiScreenCostume._currentState = uiScreenCostume._costumesToReveal.Count <= 0 ? UIScreenCostume.State.Idle : UIScreenCostume.State.DoingRevealSequence;
        // Both are forced so text and model match the worn head and body whichever row becomes
        // active.
        uiScreenCostume.UpdatePreview(uiScreenCostume._scrollViewTop.SelectedCostume, true);
        uiScreenCostume.UpdatePreview(uiScreenCostume._scrollViewBottom.SelectedCostume, true);
        // Starts on the head row; this also sets _activeScrollView, which Update's Confirm and
        // Select handling depend on.
        uiScreenCostume.ToggleRowSelector(true);
        if ((UnityEngine.Object) uiScreenCostume._coinDisplay != (UnityEngine.Object) null)
        {
          uiScreenCostume._prevCoinDisplay = UiPlayerCoinDisplay.Instance;
          UiPlayerCoinDisplay.Instance.SwapInstance(uiScreenCostume._coinDisplay);
        }
        PlayerHeadLookController.AddDisableMainCameraLock(uiScreenCostume);
        // The player stands on the model anchor so that rotating the anchor in Update turns the
        // player with it.
        pc.Warp(uiScreenCostume._modelAchor.transform, false, false);
        uiScreenCostume._screenCanvas.enabled = true;
        yield return null;
        yield return GlobalFadeController.ReleaseFadeOut(uiScreenCostume);
        uiScreenCostume._visible = true;
        uiScreenCostume._activeTransition = null;
        if (uiScreenCostume._currentState == UIScreenCostume.State.DoingRevealSequence)
        {
          UnityEngine.Debug.Log((object) "Doing reveal routine.");
          // Started on this component, which is active by now, unlike the show and hide routines.
          uiScreenCostume.StartCoroutine(uiScreenCostume.CostumeRevealRoutine());
        }
        uiScreenCostume._isInitializing = false;
      }
    }

    /// <summary>
    /// Detaches the paper doll texture from the camera and from both images before releasing and
    /// destroying it, so nothing still renders into or samples it.
    /// </summary>
    private void FreeRenderTexture()
    {
      if ((UnityEngine.Object) this._paperDollCamera != (UnityEngine.Object) null)
        this._paperDollCamera.targetTexture = null;
      if ((UnityEngine.Object) this._paperDollRender != (UnityEngine.Object) null)
        ((Graphic) this._paperDollRender).material.mainTexture = null;
      if ((UnityEngine.Object) this._paperDollOutline != (UnityEngine.Object) null)
        ((Graphic) this._paperDollOutline).material.mainTexture = null;
      if (!((UnityEngine.Object) this._paperDollRenderTexture != (UnityEngine.Object) null))
        return;
      this._paperDollRenderTexture.Release();
      UnityEngine.Object.Destroy((UnityEngine.Object) this._paperDollRenderTexture);
      this._paperDollRenderTexture = null;
    }

    /// <summary>
    /// Applies or reverts the costume choice and reverses ShowRoutine's changes. When applying, it
    /// plays selector and equipped animations and a reaction, then waits for that reaction to
    /// finish. A forced scene change keeps head and body null, skips both fades, the warp back and
    /// costume activation, and never applies changes.
    /// </summary>
    private IEnumerator HideRoutine(bool applyChanges, bool isForcedSceneChange)
    {
      UIScreenCostume uiScreenCostume = this;
      if (applyChanges && isForcedSceneChange)
        DebugPlayful.LogError((object) "Applying changes in isForcedSceneChange hide is unsupported, falling back to revert changes");
      PlayerController player = PlayerController.Instance;
      PlayerCostume headCostume = null;
      PlayerCostume bodyCostume = null;
      if ((UnityEngine.Object) player != (UnityEngine.Object) null && !isForcedSceneChange)
      {
        // Applying keeps whatever UpdatePreview last put on the model; reverting goes back to the
        // costumes worn at open.
        headCostume = applyChanges ? uiScreenCostume._previewCostumeHead : uiScreenCostume._origCostumeHead;
        bodyCostume = applyChanges ? uiScreenCostume._previewCostumeBody : uiScreenCostume._origCostumeBody;
        if (applyChanges)
        {
          uiScreenCostume._selectorTop.ResetTrigger("ShowSelector");
          uiScreenCostume._selectorTop.ResetTrigger("HideSelector");
          uiScreenCostume._selectorTop.SetTrigger("ActivateSelection");
          uiScreenCostume._selectorBottom.ResetTrigger("ShowSelector");
          uiScreenCostume._selectorBottom.ResetTrigger("HideSelector");
          uiScreenCostume._selectorBottom.SetTrigger("ActivateSelection");
          CostumeScrollViewCell topCell = uiScreenCostume._scrollViewTop.GetCellAtDataIndex(uiScreenCostume._scrollViewTop.GetCostumeIndex(headCostume)) as CostumeScrollViewCell;
          if ((UnityEngine.Object) topCell != (UnityEngine.Object) null)
            topCell.PlayEquippedAnimation();
          CostumeScrollViewCell bottomCell = uiScreenCostume._scrollViewBottom.GetCellAtDataIndex(uiScreenCostume._scrollViewBottom.GetCostumeIndex(bodyCostume)) as CostumeScrollViewCell;
          if ((UnityEngine.Object) bottomCell != (UnityEngine.Object) null)
            bottomCell.PlayEquippedAnimation();
          PlayfulAudio.PostEventAt(uiScreenCostume._soundSelectionConfirm, uiScreenCostume._uiSoundPosition);
          // A costume-specific reaction plays only when head and body ask for the same non-empty
          // event, as a matching set does; otherwise the default reaction plays.
          string defaultReactionEvent = uiScreenCostume._defaultReactionEvent;
          if (!string.IsNullOrEmpty(headCostume.DesiredReactionAnimationEvent) && headCostume.DesiredReactionAnimationEvent == bodyCostume.DesiredReactionAnimationEvent)
            defaultReactionEvent = headCostume.DesiredReactionAnimationEvent;
          player.VisualController.SetAnimTrigger(defaultReactionEvent);
          // Waits for the reaction-complete event or a Confirm press in Update.
          while (!uiScreenCostume._isReactComplete)
            yield return null;
        }
      }
      // Input is released before the fade, so no more actions arrive while the screen tears down.
      uiScreenCostume.ReleaseInput();
      PlayfulAudio.PostEventAt(uiScreenCostume._soundScreenClose, uiScreenCostume._uiSoundPosition);
      if (!isForcedSceneChange)
        yield return GlobalFadeController.RequestFadeOut(uiScreenCostume, GlobalFadeController.DesiredFadeType.Normal);
      // Deactivation, texture release and render revert all happen under the fade.
      uiScreenCostume.gameObject.SetActive(false);
      uiScreenCostume.FreeRenderTexture();
      uiScreenCostume.RevertRenderSettingOverrides();
      Resources.UnloadUnusedAssets();
      System.GC.Collect();
      PlayerHeadLookController.RemoveDisableMainCameraLock(uiScreenCostume);
      if (!isForcedSceneChange)
      {
        // Only the position is restored here.
        player.Warp(uiScreenCostume._prevPlayerPosition, false, false);
        // When reverting, these are the costumes worn when the screen opened.
        PlayerCostumeManager.Instance.TryActivateCostume(headCostume);
        PlayerCostumeManager.Instance.TryActivateCostume(bodyCostume);
        // Achievement 89 is requested when neither half is a default costume; this runs on every
        // non-forced hide, reverts included.
        if (!PlayerCostumeManager.Instance.DefaultCostumes.Contains(headCostume) && !PlayerCostumeManager.Instance.DefaultCostumes.Contains(bodyCostume))
          TypeRegistry.Resolve<IAchievementHandler>().UnlockAchievement(89.ToString());
        // Achievement 90 needs both halves not owned by default, both belonging to a set, and
        // neither being the other's match. Example: a head from set A with a body from set B
        // qualifies, while a head and body both from set A do not.
        if (!headCostume.OwnedByDefault && !bodyCostume.OwnedByDefault && (UnityEngine.Object) headCostume.MatchingCostume != (UnityEngine.Object) null && (UnityEngine.Object) bodyCostume.MatchingCostume != (UnityEngine.Object) null && (UnityEngine.Object) headCostume.MatchingCostume != (UnityEngine.Object) bodyCostume && (UnityEngine.Object) bodyCostume.MatchingCostume != (UnityEngine.Object) headCostume)
          TypeRegistry.Resolve<IAchievementHandler>().UnlockAchievement(90.ToString());
      }
      uiScreenCostume._screenCanvas.enabled = false;
      if ((UnityEngine.Object) uiScreenCostume._prevCoinDisplay != (UnityEngine.Object) null)
      {
        UiPlayerCoinDisplay.Instance.SwapInstance(uiScreenCostume._prevCoinDisplay);
        uiScreenCostume._prevCoinDisplay = null;
      }
      if ((UnityEngine.Object) CameraManager.Instance != (UnityEngine.Object) null)
        CameraManager.Instance.EnableMainCamera(false);
      // Falls back to world forward when no object carries the stall tag; the camera orbit snaps
      // to look along that heading.
      GameObject costumeStall = GameObject.FindGameObjectWithTag(_costumeStallTag);
      Vector3 stallForward = (UnityEngine.Object) costumeStall == (UnityEngine.Object) null ? Vector3.forward : costumeStall.transform.forward;
      CameraManager.Instance.FreeLookCameraModifier.SnapOrbitToHeading(CameraManager.GetLookAtHeading(stallForward));
      // One frame so the camera snap is rendered before the fade lifts.
      yield return null;
      if (!isForcedSceneChange)
        yield return GlobalFadeController.ReleaseFadeOut(uiScreenCostume, GlobalFadeController.DesiredFadeType.Normal);
      if ((UnityEngine.Object) FlatscreenHUDCamera.Instance != (UnityEngine.Object) null)
        FlatscreenHUDCamera.Instance.RemoveHideHudLock(uiScreenCostume);
      if ((UnityEngine.Object) CharShadowRenderer.Instance != (UnityEngine.Object) null)
        CharShadowRenderer.Instance.enabled = true;
      uiScreenCostume._visible = false;
      player.VisualController.FaceCamera();
      // On the apply path, NewCostumeEquippedRoutine removes the position lock later; otherwise it
      // is removed here.
      if (applyChanges && !isForcedSceneChange)
        StaticCoroutine.Do(uiScreenCostume.NewCostumeEquippedRoutine());
      else
        player.RemovePositionLock(uiScreenCostume);
      // Cleared last so the next Show is accepted only after teardown is complete.
      uiScreenCostume._activeTransition = null;
    }

    /// <summary>
    /// Disables every enabled light in the scene that does not belong to this screen, then forces
    /// shadows on at low resolution with a four pixel-light limit. It also swaps in the screen's
    /// fog and sun when both the current instance and the override exist. Previous values are saved
    /// for RevertRenderSettingOverrides, so the two calls must come in pairs. FindObjectsOfType
    /// skips inactive objects, so their lights are untouched.
    /// </summary>
    private void ApplyRenderSettingOverrides()
    {
      this._activeLights = UnityEngine.Object.FindObjectsOfType<Light>().Where<Light>((System.Func<Light, bool>) (x =>
      {
        return x.enabled && !_childLights.Contains(x);
      })).ToArray<Light>();
      for (int index = 0; index < this._activeLights.Length; ++index)
      {
        if ((UnityEngine.Object) this._activeLights[index] != (UnityEngine.Object) null)
          this._activeLights[index].enabled = false;
      }
      this._prevShadowQuality = QualitySettings.shadows;
      QualitySettings.shadows = ShadowQuality.All;
      this._prevShadowResolution = QualitySettings.shadowResolution;
      QualitySettings.shadowResolution = ShadowResolution.Low;
      this._prevPixelLightCount = QualitySettings.pixelLightCount;
      QualitySettings.pixelLightCount = 4;
      if ((UnityEngine.Object) GlobalFogControl.Instance != (UnityEngine.Object) null && (UnityEngine.Object) this._fogControlOverride != (UnityEngine.Object) null)
      {
        this._prevFogControl = GlobalFogControl.Instance;
        GlobalFogControl.Instance.SwapInstance(this._fogControlOverride);
      }
      // The sun is swapped only when both a current instance and an override exist.
      if (!((UnityEngine.Object) SunLight.Instance != (UnityEngine.Object) null) || !((UnityEngine.Object) this._sunLightOverride != (UnityEngine.Object) null))
        return;
      this._prevSunLight = SunLight.Instance;
      SunLight.Instance.SwapInstance(this._sunLightOverride);
    }

    /// <summary>
    /// Re-enables only the lights this screen disabled, skipping any destroyed since, and restores
    /// the saved shadow, light-count, fog and sun state.
    /// </summary>
    private void RevertRenderSettingOverrides()
    {
      for (int index = 0; index < this._activeLights.Length; ++index)
      {
        if ((UnityEngine.Object) this._activeLights[index] != (UnityEngine.Object) null)
          this._activeLights[index].enabled = true;
      }
      QualitySettings.shadows = this._prevShadowQuality;
      QualitySettings.shadowResolution = this._prevShadowResolution;
      QualitySettings.pixelLightCount = this._prevPixelLightCount;
      if ((UnityEngine.Object) GlobalFogControl.Instance != (UnityEngine.Object) null)
      {
        GlobalFogControl.Instance.SwapInstance(this._prevFogControl);
        this._prevFogControl = null;
      }
      if (!((UnityEngine.Object) SunLight.Instance != (UnityEngine.Object) null))
        return;
      SunLight.Instance.SwapInstance(this._prevSunLight);
      this._prevSunLight = null;
    }

    /// <summary>
    /// Handles input each frame while the screen is visible, focused, set up and not revealing.
    /// Rotation and the Confirm-to-skip during hide run even mid-transition; Cancel, Confirm and
    /// Select wait until _activeTransition clears.
    /// </summary>
    private void Update()
    {
      PlayerController player = PlayerController.Instance;
      if (!this._visible || !GlobalInputManager.HasFocus((MonoBehaviour) this) || (UnityEngine.Object) player == (UnityEngine.Object) null || this._actions == null || this._currentState == UIScreenCostume.State.DoingRevealSequence || this._isInitializing)
        return;
      // Lets the player cut short HideRoutine's wait for the reaction animation.
      if (this._hiding && this._actions.Confirm.WasPressed)
        this._isReactComplete = true;
      if (this._actions.Rotate.IsPressed)
      {
        // A negative (left) Rotate value gives positive degrees. Example: speed 90 with a 0.02 s
        // frame turns 1.8 degrees; anchor and player turn together, and the look direction follows
        // the new forward.
        float degrees = Time.deltaTime * this._modelRotationSpeed * ((double) this._actions.Rotate.Value < 0.0 ? 1f : -1f);
        this._modelAchor.transform.Rotate(Vector3.up, degrees);
        player.transform.Rotate(Vector3.up, degrees);
        player.VisualController.SetLookForward(player.transform.forward);
      }
      if (this._activeTransition != null)
        return;
      // On the first frame that gets this far, the flag is set and both previews are refreshed, so
      // unlocked but unowned costumes can be worn from then on.
      if (!this._isPreviewPressed)
      {
        this._isPreviewPressed = true;
        this.UpdatePreview(this._scrollViewTop.SelectedCostume);
        this.UpdatePreview(this._scrollViewBottom.SelectedCostume);
      }
      if (this._actions.Cancel.WasPressed)
      {
        this.Hide(false);
      }
      else
      {
        if (this._purchasing)
          return;
        if (this._currentState == UIScreenCostume.State.Idle && this._actions.Confirm.WasPressed)
        {
          // Confirm checks the active row first. A locked costume opens the DLC dialog or plays
          // the fail sound. An unowned costume opens the purchase dialog if coins suffice and
          // plays the fail sound otherwise.
          PlayerCostume selectedCostume = this._activeScrollView.SelectedCostume;
          if (selectedCostume.UnlockStatus.Result != UnlockableContentManager.UnlockResultType.Unlocked)
          {
            if (selectedCostume.UnlockStatus.Result == UnlockableContentManager.UnlockResultType.DlcNotAvailable)
              UiDialogueBox.ShowDialogue(selectedCostume.UnlockStatus.ReasonTerm, "generic_confirm", "TitleScreen_Cancel", new System.Action(this.OnConfirmDlc));
            else
              PlayfulAudio.PostEventAt(this._soundSelectionFailed, this._uiSoundPosition);
            return;
          }
          if (!PlayerCostumeManager.Instance.DoesPlayerOwnCostume(selectedCostume))
          {
            // Example: 40 coins against a price of 50 plays the fail sound, while 50 coins opens
            // the dialog.
            if (SuperLuckyRecordManager.Instance.ProfileStats.TotalCoins.GetIntValue() < selectedCostume.Price)
              PlayfulAudio.PostEventAt(this._soundSelectionFailed, this._uiSoundPosition);
            else
              UiDialogueBox.ShowDialogue("costumescreen_confirm_purchase", "generic_confirm", "TitleScreen_Cancel", new System.Action(this.OnConfirmPurchase), uidialogueboxoption: UiDialogueBox.DialogueBoxOption.WithCoins);
            return;
          }
          // The other row is checked next; if its selection cannot be worn, focus moves to that
          // row and its cell plays the error animation instead of leaving.
          CostumeScrollView costumeScrollView = this._isSelectingHead ? this._scrollViewBottom : this._scrollViewTop;
          PlayerCostume selectedCostume1 = costumeScrollView.SelectedCostume;
          if (selectedCostume1.UnlockStatus.Result != UnlockableContentManager.UnlockResultType.Unlocked || !PlayerCostumeManager.Instance.DoesPlayerOwnCostume(selectedCostume1))
          {
            this.ToggleRowSelector(!this._isSelectingHead);
            CostumeScrollViewCell indexCostumeScrollViewCell = costumeScrollView.GetCellAtDataIndex(costumeScrollView.GetCostumeIndex(selectedCostume1)) as CostumeScrollViewCell;
            if ((UnityEngine.Object) indexCostumeScrollViewCell != (UnityEngine.Object) null)
              indexCostumeScrollViewCell.PlayErrorAnimation();
            PlayfulAudio.PostEventAt(this._soundSelectionFailed, this._uiSoundPosition);
            return;
          }
          // Both halves are unlocked and owned, so the screen leaves and keeps the previews.
          this.Hide(true);
        }
        // A fresh, mostly vertical press switches rows only when it points at the other row (up
        // from body, down from head). Anything mostly horizontal steps one cell.
        if (this._actions.Select.IsPressed)
        {
          Vector2 selectInput = this._actions.Select.Value;
          if (this._actions.Select.WasPressed && (double) Mathf.Abs(selectInput.y) > (double) Mathf.Abs(selectInput.x))
          {
            if ((double) selectInput.y > 0.0 && !this._isSelectingHead || (double) selectInput.y < 0.0 && this._isSelectingHead)
            {
              this.ToggleRowSelector(!this._isSelectingHead);
              PlayfulAudio.PostEventAt(this._soundToggleTopBottomSelection, this._uiSoundPosition);
            }
          }
          else
          {
            // While in ChangingLeftRightSelect only a fresh press moves again. Held input waits
            // until UpdateCostumeSelected resets the state to Idle. Ties between the axes and held
            // vertical input also return here.
            if (this._currentState == UIScreenCostume.State.ChangingLeftRightSelect && !this._actions.Select.WasPressed || (double) Mathf.Abs(selectInput.y) >= (double) Mathf.Abs(selectInput.x))
              return;
            // Only the sign of x matters, so any horizontal input moves exactly one cell.
            int steps = (double) selectInput.x > 0.0 ? 1 : -1;
            this._currentState = UIScreenCostume.State.ChangingLeftRightSelect;
            this._activeScrollView.MoveSelection(steps);
            PlayfulAudio.PostEventAt(this._soundScrollItem, this._uiSoundPosition);
          }
        }
      }
    }

    /// <summary>
    /// Grants ownership at once, refreshes the row and preview, then passes the price to the HUD
    /// purchase; _purchasing stays set until OnPurchaseComplete. The third argument uses integer
    /// division, so a price of 12 passes 2.
    /// </summary>
    private void OnConfirmPurchase()
    {
      this._purchasing = true;
      PlayfulAudio.PostEventAt(this._soundSelectionSuccess, this._uiSoundPosition);
      PlayerCostumeManager.Instance.GrantOwnershipForCostume(this._activeScrollView.SelectedCostume);
      this._activeScrollView.RefreshData();
      this.UpdatePreview(this._activeScrollView.SelectedCostume);
      FlatscreenHUDCamera.Instance.DoPurchase(this._activeScrollView.SelectedCostume.Price, new System.Action(this.OnPurchaseComplete), new int?(this._activeScrollView.SelectedCostume.Price / 5), this);
    }

    /// <summary>
    /// Opens the store page for the selected costume when the DLC dialog is confirmed.
    /// </summary>
    private void OnConfirmDlc() => UnlockableContentManager.Instance.ShowStorePageToUnlock(this._activeScrollView.SelectedCostume);

    /// <summary>
    /// Re-enables Confirm and Select input, then requests the achievement only when
    /// CheckMainCostumeStatus passes for MainCostumes.
    /// </summary>
    private void OnPurchaseComplete()
    {
      this._purchasing = false;
      if (!PlayerCostumeManager.Instance.CheckMainCostumeStatus(this.MainCostumes))
        return;
      TypeRegistry.Resolve<IAchievementHandler>().UnlockAchievement(91.ToString());
    }

    /// <summary>
    /// Ignored during the reveal so reveal selections do not reset the state; otherwise it returns
    /// to Idle, which allows the next horizontal step.
    /// </summary>
    public void UpdateCostumeSelected(PlayerCostume costume)
    {
      if (this._currentState == UIScreenCostume.State.DoingRevealSequence)
        return;
      this._currentState = UIScreenCostume.State.Idle;
      this.UpdatePreview(costume);
    }

    /// <summary>
    /// Resets the top selector's triggers, including a pending ActivateSelection from a hide, so
    /// only the new show or hide fires. It then shows one row's selector and hides the other's,
    /// repoints _activeScrollView and refreshes that row's preview.
    /// </summary>
    private void ToggleRowSelector(bool selectTop)
    {
      this._isSelectingHead = selectTop;
      this._selectorTop.ResetTrigger("ShowSelector");
      this._selectorTop.ResetTrigger("HideSelector");
      this._selectorTop.ResetTrigger("ActivateSelection");
      if (this._isSelectingHead)
      {
        this._selectorTop.SetTrigger("ShowSelector");
        this._selectorBottom.SetTrigger("HideSelector");
      }
      else
      {
        this._selectorBottom.SetTrigger("ShowSelector");
        this._selectorTop.SetTrigger("HideSelector");
      }
      this._activeScrollView = this._isSelectingHead ? this._scrollViewTop : this._scrollViewBottom;
      this.UpdatePreview(this._activeScrollView.SelectedCostume);
    }

    /// <summary>
    /// Title, flavor and the Confirm label change only for the active row's kind or when forced;
    /// otherwise only whether the costume can be worn is worked out. A costume that cannot be
    /// previewed falls back to the original of its kind, and the costume actually applied becomes
    /// the preview that HideRoutine keeps. Example: scrolling to a locked body leaves the original
    /// body on the model.
    /// </summary>
    private void UpdatePreview(PlayerCostume costume, bool force = false)
    {
      if ((UnityEngine.Object) this._textTitle == (UnityEngine.Object) null || (UnityEngine.Object) this._textFlavor == (UnityEngine.Object) null || (UnityEngine.Object) this._actionBar == (UnityEngine.Object) null)
        return;
      bool canPreview = false;
      bool own = PlayerCostumeManager.Instance.DoesPlayerOwnCostume(costume);
      bool isHead = costume is PlayerCostumeHead;
      if (force || isHead && this._isSelectingHead || !isHead && !this._isSelectingHead)
      {
        this._textTitle.SetTerm(costume.TitleTerm, this._textTitle.mTermSecondary);
        // Only Unlocked allows a preview; every other result leaves canPreview false and changes
        // the flavor text and the Confirm action's state.
        switch (costume.UnlockStatus.Result)
        {
          case UnlockableContentManager.UnlockResultType.Unlocked:
            // Owned costumes always preview; unowned ones only once _isPreviewPressed is set.
            canPreview = own || this._isPreviewPressed;
            this._textFlavor.SetTerm(costume.FlavorTextTerm);
            this._actions.ChangeState(own ? UIScreenCostume.Actions.State.Confirm : UIScreenCostume.Actions.State.Purchase);
            break;
          case UnlockableContentManager.UnlockResultType.GameProgressRequired:
            this._textFlavor.SetTerm(this._gameProgressRequiredTerm);
            this._actions.ChangeState(UIScreenCostume.Actions.State.NoAction);
            break;
          case UnlockableContentManager.UnlockResultType.DlcNotAvailable:
            this._textFlavor.SetTerm(this._dlcRequiredTerm);
            this._actions.ChangeState(UIScreenCostume.Actions.State.Dlc);
            break;
          case UnlockableContentManager.UnlockResultType.SecretRequired:
            this._textFlavor.SetTerm(costume.SecretRequirementReasonTerm);
            this._actions.ChangeState(UIScreenCostume.Actions.State.NoAction);
            break;
        }
      }
      else
        canPreview = (own || this._isPreviewPressed) && costume.UnlockStatus.Result == UnlockableContentManager.UnlockResultType.Unlocked;
      if (!canPreview)
        costume = isHead ? this._origCostumeHead : this._origCostumeBody;
      this._playerCostumeSwapper.ApplyCostume(costume, true);
      if (isHead)
        this._previewCostumeHead = costume;
      else
        this._previewCostumeBody = costume;
      // The action bar is rebuilt on every call, so it follows the latest Confirm state.
      this._actionBar.SetActions(this._actions.GetValidActions(), this._wasGamepadLastDeviceUsed);
    }

    /// <summary>
    /// Mirrors Show's input setup; afterwards _actions is null, and Update returns early until the
    /// next Show.
    /// </summary>
    private void ReleaseInput()
    {
      GlobalInputManager.RemoveListener((MonoBehaviour) this);
      UIInputManager.DisableShowMenu = false;
      this._actions.OnLastInputTypeChanged -= new System.Action<BindingSourceType>(this.InputTypeChanged);
      UIInputManager.GetActions().OnLastInputTypeChanged -= new System.Action<BindingSourceType>(this.InputTypeChanged);
      this._actions.Destroy();
      this._actions = null;
    }

    private void InputTypeChanged(BindingSourceType type)
    {
      // Only device bindings count as gamepad; keyboard and mouse bindings clear the flag before
      // the action bar refreshes.
      this._wasGamepadLastDeviceUsed = type == BindingSourceType.DeviceBindingSource;
      this._actionBar.RefreshActions(this._wasGamepadLastDeviceUsed);
    }

    /// <summary>
    /// Screen input actions, created on each visit: the constructor builds them, Initialize adds
    /// bindings, ChangeState relabels Confirm and GetValidActions lists what the action bar shows.
    /// </summary>
    private class Actions : PlayerActionSet
    {
      private UIScreenCostume.Actions.State _currentState;
      public PlayerTwoAxisAction Select;
      public PlayerOneAxisAction Rotate;
      private PlayerAction _rotateLeft;
      private PlayerAction _rotateRight;
      public PlayerAction Preview;
      public PlayerAction Cancel;
      public PlayerAction Confirm;
      public PlayerAction Up;
      public PlayerAction Down;
      public PlayerAction Left;
      public PlayerAction Right;
      private const string ConfirmTerm = "generic_confirm";
      private const string PurchaseTerm = "keybind_UI_purchase";
      private const string ShowDlcTerm = "keybind_UI_showdlc";

      public Actions()
      {
        this.Up = this.CreatePlayerAction("Up", "keybind_UI_up");
        this.Down = this.CreatePlayerAction("Down", "keybind_UI_down");
        this.Left = this.CreatePlayerAction("Left", "keybind_UI_left");
        this.Right = this.CreatePlayerAction("Right", "keybind_UI_right");
        // Combines the four directions into one two-axis value, with negative x for left and
        // negative y for down.
        this.Select = this.CreateTwoAxisPlayerAction(this.Left, this.Right, this.Down, this.Up, "keybind_UI_select");
        this._rotateLeft = this.CreatePlayerAction("_rotateLeft", null);
        this._rotateRight = this.CreatePlayerAction("_rotateRight", null);
        // Negative while rotating left and positive while rotating right, which Update turns into
        // opposite turn directions.
        this.Rotate = this.CreateOneAxisPlayerAction(this._rotateLeft, this._rotateRight, "keybind_UI_rotate");
        this.Preview = this.CreatePlayerAction("Preview", "keybind_UI_preview");
        this.Cancel = this.CreatePlayerAction("Quit", "menu_Quit");
        this.Confirm = this.CreatePlayerAction("Confirm", ConfirmTerm);
      }

      public void Initialize()
      {
        // Rotation uses the right stick and A/D; navigation uses arrows, left stick and D-pad;
        // Confirm uses the UI select control plus both Enter keys.
        this._rotateLeft.AddDefaultBinding(InputControlType.RightStickLeft);
        this._rotateLeft.AddDefaultBinding(Key.A);
        this._rotateRight.AddDefaultBinding(InputControlType.RightStickRight);
        this._rotateRight.AddDefaultBinding(Key.D);
        this.Up.AddDefaultBinding(Key.UpArrow);
        this.Up.AddDefaultBinding(InputControlType.LeftStickUp);
        this.Up.AddDefaultBinding(InputControlType.DPadUp);
        this.Down.AddDefaultBinding(Key.DownArrow);
        this.Down.AddDefaultBinding(InputControlType.LeftStickDown);
        this.Down.AddDefaultBinding(InputControlType.DPadDown);
        this.Left.AddDefaultBinding(Key.LeftArrow);
        this.Left.AddDefaultBinding(InputControlType.LeftStickLeft);
        this.Left.AddDefaultBinding(InputControlType.DPadLeft);
        this.Right.AddDefaultBinding(Key.RightArrow);
        this.Right.AddDefaultBinding(InputControlType.LeftStickRight);
        this.Right.AddDefaultBinding(InputControlType.DPadRight);
        this.Preview.AddDefaultBinding(InputControlType.Action4);
        this.Preview.AddDefaultBinding(Key.Space);
        this.Cancel.AddDefaultBinding(GlobalInputManager.GetControlTypeForUIBack());
        this.Cancel.AddDefaultBinding(Key.Escape);
        this.Confirm.AddDefaultBinding(GlobalInputManager.GetControlTypeForUISelect());
        this.Confirm.AddDefaultBinding(Key.PadEnter);
        this.Confirm.AddDefaultBinding(Key.Return);
      }

      /// <summary>
      /// Relabels Confirm for Confirm, Dlc and Purchase, while Invalid and NoAction keep the last
      /// label, since GetValidActions leaves Confirm out in those states. Returns early when the
      /// state is unchanged.
      /// </summary>
      public void ChangeState(UIScreenCostume.Actions.State newState)
      {
        if (this._currentState == newState)
          return;
        switch (newState)
        {
          case UIScreenCostume.Actions.State.Confirm:
            this.Confirm.LocTerm = ConfirmTerm;
            break;
          case UIScreenCostume.Actions.State.Dlc:
            this.Confirm.LocTerm = "keybind_UI_showdlc";
            break;
          case UIScreenCostume.Actions.State.Purchase:
            this.Confirm.LocTerm = "keybind_UI_purchase";
            break;
        }
        this._currentState = newState;
      }

      /// <summary>
      /// Invalid yields an empty array. Otherwise Cancel, Select and Rotate are listed, with
      /// Confirm first only in the Purchase and Confirm states, so Dlc and NoAction leave it out.
      /// </summary>
      public IInputControl[] GetValidActions()
      {
        List<IInputControl> inputControlList = new List<IInputControl>();
        if (this._currentState != UIScreenCostume.Actions.State.Invalid)
        {
          if (this._currentState == UIScreenCostume.Actions.State.Purchase || this._currentState == UIScreenCostume.Actions.State.Confirm)
            inputControlList.Add((IInputControl) this.Confirm);
          inputControlList.Add((IInputControl) this.Cancel);
          inputControlList.Add((IInputControl) this.Select);
          inputControlList.Add((IInputControl) this.Rotate);
        }
        return inputControlList.ToArray();
      }

      /// <summary>
      /// Invalid is the starting value, so an action bar built before the first ChangeState is
      /// empty.
      /// </summary>
      public enum State
      {
        Invalid,
        Confirm,
        Purchase,
        Dlc,
        NoAction,
      }
    }

    private enum State
    {
      Idle,
      ChangingTopBottomSelect,
      ChangingLeftRightSelect,
      DoingRevealSequence,
    }
  }
}
