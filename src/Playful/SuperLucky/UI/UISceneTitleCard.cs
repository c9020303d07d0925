/*
 * Shows a localized level title card over the scene after a level finishes loading, driven by
 * global scene-load and pause events. Awake subscribes to those events. On a fresh load the card
 * is set Off, its title and subtitle texts are refreshed, and the level's meta-info picks a
 * display mode that starts one of two coroutines. The automatic coroutine waits until gameplay is
 * idle and the HUD is visible, while the manual one runs on timed delays and also fires the
 * fade-out trigger. Every visibility change goes through ChangeState, which toggles the Animator
 * and Canvas and records the previous state so a pause can be undone.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Ui.Text;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.Ui
{
    public class UISceneTitleCard : MonoBehaviour
    {
        /// <summary>
        /// ChangeState maps each value except None to enabled flags on the Animator and Canvas.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// This is the field's default before any transition, so the first ChangeState(Off)
            /// counts as a change.
            /// </summary>
            None,
            Off,
            PreShow,
            Showing,
            /// <summary>
            /// Entered only from Showing when the game pauses.
            /// </summary>
            Paused,
            PostShow,
        }

        /// <summary>
        /// Holds the state before the latest transition; OnPauseStateChanged reads it to return to
        /// Showing after a pause.
        /// </summary>
        private State _prevState;
        private State _state;
        /// <summary>
        /// ShowTrigger starts the card animation, and HideTrigger is fired only by the manual-mode
        /// coroutine.
        /// </summary>
        private const string ShowTrigger = "Action";
        private const string HideTrigger = "ManualFadeOut";

        private Animator _animator;
        private const string IsManualAnimParamName = "IsManual";
        /// <summary>
        /// Hash of the IsManual bool, cached in Awake so SetBool does not hash the string on each
        /// call.
        /// </summary>
        private int _isManualAnimParamID;

        private Canvas _canvas;
        /// <summary>
        /// Handle of the pending show coroutine, or null; each coroutine clears it at its end, and
        /// StopDelayShowCoroutine clears it when it cancels one.
        /// </summary>
        private Coroutine _delayShowCoroutine;
        
        // SERIALIZED

        // serialized
        [SerializeField] private List<LevelSettings.LevelType> _autoShowForLevelTypes = new List<LevelSettings.LevelType>();

#pragma warning disable 0414 // serialized data used for editor
        [TooltipAttribute("No longer supported")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)] private string _manualShowTitleTrigger = ShowTrigger;
#pragma warning restore 0414

        /// <summary>
        /// Each entry gets the level's term, but it is skipped unless it has a TMP_Text on the same
        /// object and a TextShaderSwapper in its children.
        /// </summary>
        [SerializeField] private List<Localize> _sceneTitleTexts = new List<Localize>();
        /// <summary>
        /// Same component requirements as the title list; these get the hub's term or are
        /// deactivated.
        /// </summary>
        [SerializeField] private List<Localize> _sceneSubTitleTexts = new List<Localize>();

        // UNITY

        private void Awake()
        {
            // The Canvas may sit on a child; if no Canvas or Animator is found, ChangeState
            // refuses every transition.
            _canvas = GetComponentInChildren<Canvas>();
            _animator = GetComponent<Animator>();
            _isManualAnimParamID = Animator.StringToHash(IsManualAnimParamName);

            // These subscriptions are removed in OnDestroy rather than OnDisable, so a disabled
            // card still reacts to scene loads and pauses.
            GameConfiguration.OnBeforeSceneLoad += OnBeforeSceneLoad;
            GameConfiguration.OnAllScenesLoadedFreshStart += OnAllScenesLoadedFreshStart;
            GameConfiguration.OnPauseStateChanged += OnPauseStateChanged;
        }

        private void OnDisable()
        {
            // Cancels a pending show when the card is disabled and leaves the handle null for the
            // next load.
            StopDelayShowCoroutine();
        }

        private void OnDestroy()
        {
            GameConfiguration.OnBeforeSceneLoad -= OnBeforeSceneLoad;
            GameConfiguration.OnAllScenesLoadedFreshStart -= OnAllScenesLoadedFreshStart;
            GameConfiguration.OnPauseStateChanged -= OnPauseStateChanged;
        }

        // PRIVATE

        private LevelSettings.LevelType GetActiveLevelType()
        {
            // Falls back to Normal, and logs an error, when no LevelSettings is active.
            LevelSettings.LevelType typeOfLevel = LevelSettings.LevelType.Normal;
            LevelSettings levelSettings = GameConfiguration.Instance.ActiveLevelSettings;
            if (levelSettings == null)
            {
                DebugPlayful.LogError("Failed to find valid LevelSettings");
            }
            else
            {
                typeOfLevel = levelSettings.TypeOfLevel;
            }
            return typeOfLevel;
        }

        // EVENT HANDLERS

        private void OnBeforeSceneLoad()
        {
            // hide ASAP when transitioning scenes to avoid any animated artifacts 
            ChangeState(State.Off);
        }

        /// <summary>
        /// On each fresh load the card resets to Off, refreshes its text and cancels any pending
        /// show, then chooses a mode from the persistent level's cached meta-info. With no world
        /// map manager, no meta, or a TitleCardMode of None, the card stays Off.
        /// </summary>
        private void OnAllScenesLoadedFreshStart()
        {
            // flow: Awake -> OnBeforeSceneLoad -> OnAllScenesLoadedFreshStart
            
            if (_animator == null)
            {
                DebugPlayful.LogError("Failed to find valid Animator, early out");
                return;
            }

            // early initialization
            ChangeState(State.Off);
            UpdateTitleText();
            // Cancelling the old sequence before a new one starts keeps a single show sequence
            // tied to the handle.
            StopDelayShowCoroutine();

            LevelSettings.LevelType typeOfLevel = GetActiveLevelType();

            // pull settings off of level meta-info controlled by World Builders
            LevelInfo levelInfo = null;
            IWorldMapManager worldMapMgr = TypeRegistry.Resolve<IWorldMapManager>();
            if (worldMapMgr != null)
            {
                LevelMeta meta = worldMapMgr.GetCachedMetaData(GameScenesInterface.PersistentLevelName);
                if (meta != null && meta.LevelInfo != null)
                {
                    levelInfo = meta.LevelInfo;

                    // show on all except for None
                    if (levelInfo != null && levelInfo.TitleCardMode != LevelInfo.TitleCardDisplayMode.None)
                    {
                        // reset anim controller
                        if (levelInfo.TitleCardMode == LevelInfo.TitleCardDisplayMode.Automatic)
                        {
                            // Automatic mode clears IsManual, and no code path fires HideTrigger
                            // in this mode; showing waits until gameplay settles.
                            _animator.SetBool(_isManualAnimParamID, false);
                            typeOfLevel = LevelSettings.LevelType.SideScrolling; // fake out autoshow for this mode
                            
                            // start sequence
                            _delayShowCoroutine = StartCoroutine(DelayAutoShowUntilGameplayStarted());
                        }
                        else
                        {
                            // Manual mode sets IsManual and uses the level's start delay and
                            // on-screen duration, in seconds, to time the show and the hide.
                            _animator.SetBool(_isManualAnimParamID, true);

                            // start sequence
                            _delayShowCoroutine = StartCoroutine(DelayManualShow(levelInfo.TitleCardDisplayStartDelay, levelInfo.TitleCardDurationBeforeFadeOut));
                        }


                    }
                }
            }            
        }

        /// <summary>
        /// Pausing hides the card only while it is Showing. Unpausing restores Showing whenever the
        /// state before the latest transition was Showing. Example: from Showing, a pause leaves
        /// prev Showing and state Paused, so the unpause returns to Showing.
        /// </summary>
        private void OnPauseStateChanged(bool isPaused)
        {
            if (isPaused)
            {
                if (_state == State.Showing)
                {
                    ChangeState(State.Paused);
                }
            }
            else if (_prevState == State.Showing)
            {
                ChangeState(State.Showing);
            }
        }

        /// <summary>
        /// Title texts update only when an active level exists, while subtitle texts are processed
        /// on every call.
        /// </summary>
        private void UpdateTitleText()
        {
            LevelInfo levelInfo = CheckpointManager.GetActiveLevelInfo();
            LevelInfo hubInfo = CheckpointManager.GetActiveHubLevelInfo();
            if (levelInfo != null)
            {
                // apply to all title texts
                foreach (Localize localize in _sceneTitleTexts)
                {
                    if (localize == null) continue;

                    TMP_Text tmpText = localize.GetComponent<TMP_Text>();
                    TextShaderSwapper shaderSwapper = localize.GetComponentInChildren<TextShaderSwapper>();
                    if (tmpText == null || shaderSwapper == null) continue;

                    tmpText.font = null;
                    localize.SetTerm(levelInfo.LocalizationKey, null);
                    HACKRemoveJapaneseNewlines(localize);
                    // Marks the mesh dirty and refreshes the shader swapper so the new term is
                    // rebuilt on screen.
                    tmpText.SetVerticesDirty();
                    shaderSwapper.UpdateTexts();
                }
            }

            // apply to all subtitle texts
            string subTitleKey = string.Empty;

            // This is a reference comparison. In a sub-level of hub H, the subtitle gets H's key.
            // In H itself both infos are the same object, so the key stays empty and every
            // subtitle object is deactivated.
            if (hubInfo != null && hubInfo != levelInfo)
            {
                subTitleKey = hubInfo.LocalizationKey;
            }

            foreach (Localize localize in _sceneSubTitleTexts)
            {
                if (localize == null) continue;

                TMP_Text tmpText = localize.GetComponent<TMP_Text>();
                TextShaderSwapper shaderSwapper = localize.GetComponentInChildren<TextShaderSwapper>();
                if (tmpText == null || shaderSwapper == null) continue;

                tmpText.font = null;
                if (string.IsNullOrEmpty(subTitleKey))
                {
                    // subtitle not used, so turn this object off
                    localize.gameObject.SetActive(false);
                }
                else
                {
                    // subtitle used
                    localize.gameObject.SetActive(true);
                    localize.SetTerm(subTitleKey, null);
                }

                HACKRemoveJapaneseNewlines(localize);
                tmpText.SetVerticesDirty();
                shaderSwapper.UpdateTexts();
            }
            
        }

        private void HACKRemoveJapaneseNewlines(Localize localize)
        {
            // Remove any embedded newlines in Japanese translations
            
            if (localize == null)
                return;

            // Requires an exact match on the language name; any other language leaves the text as
            // it is.
            if (LocalizationManager.CurrentLanguage != "Japanese")
                return;

            TMPro.TextMeshProUGUI textMeshProUGUI = localize.GetComponent<TMPro.TextMeshProUGUI>();
            // Replaces each "\n" with a space, and only on a TextMeshProUGUI; a TMP_Text of
            // another type keeps its newlines.
            if (textMeshProUGUI != null)
                textMeshProUGUI.text = textMeshProUGUI.text.Replace("\n", " ");

         }

        /// <summary>
        /// Runs when automatic waiting ends: it clears the pending handle, switches to Showing and
        /// fires ShowTrigger.
        /// </summary>
        private void AutoShow()
        {
            StopDelayShowCoroutine();
            ChangeState(State.Showing);

            if (_animator != null)
            {
                _animator.SetTrigger(ShowTrigger);
            }
        }

        private IEnumerator DelayAutoShowUntilGameplayStarted()
        {
            // PreShow keeps both the Animator and the Canvas off while waiting.
            ChangeState(State.PreShow);

            // wait until player has control and active fade completes
            while (true)
            {
                // WaitWhile polls this every frame, so any one blocker keeps the coroutine
                // waiting: an input lock, a cutscene, dialogue, a partial fade or a hidden HUD.
                yield return new WaitWhile(() => 
                    PlayerController.Instance.HasInputLock
                    || CutsceneSequence.HasActiveCutscene
                    || DialogueManager.Instance.IsPlaying()
                    || GlobalFadeController.IsPartiallyFadedOut
                    || FlatscreenHUDCamera.IsHudVisible() == false);
                
                // one more frame to ensure we've stabilized
                yield return null;
                
                // now we need to ensure we're STILL there after this extra frame (ex after boss stage complete vfx, the gameplay input remains locked, but don't want ti to show)
                if (    !PlayerController.Instance.HasInputLock
                        && !CutsceneSequence.HasActiveCutscene
                        && !DialogueManager.Instance.IsPlaying()
                        && !GlobalFadeController.IsPartiallyFadedOut 
                        && FlatscreenHUDCamera.IsHudVisible())
                {
                    // The loop ends only if all five conditions still hold one frame later;
                    // otherwise it returns to WaitWhile.
                    break;
                }

                // continue waiting because we went back into one of the check state
                // this means that in underground cave, following the arrow wipe (Circle_In) and fade in (PauseFadeInEnd),
                // the lantern cutscene will play a little bit later, so we want to delay continue to auto-show title card until it does
            }

            // show title card
            AutoShow();
            _delayShowCoroutine = null;
        }

        /// <summary>
        /// Example: a delay of 1.5 and a duration of 3 show the card 1.5 s after the load and fire
        /// HideTrigger 3 s later, at 4.5 s. WaitForSeconds counts scaled time, so changes to
        /// Time.timeScale stretch or shrink both waits.
        /// </summary>
        private IEnumerator DelayManualShow(float delayBeforeShow, float durationToShowBeforeHide)
        {
            if (_animator == null)
            {
                yield return null;
            }
            
            ChangeState(State.PreShow);
            yield return new WaitForSeconds(delayBeforeShow);
            
            // show title card
            ChangeState(State.Showing);
            // The switch to Showing just above re-enabled the Animator, so this trigger reaches an
            // enabled Animator.
            _animator.SetTrigger(ShowTrigger);
            yield return new WaitForSeconds(durationToShowBeforeHide);
            
            // hide title card
            _animator.SetTrigger(HideTrigger);
            // The state stays Showing after the hide trigger until another transition changes it.
            _delayShowCoroutine = null;
        }

        private void HideComplete()
        {
            // PostShow turns off both the Animator and the Canvas, the same as Off.
            ChangeState(State.PostShow);
        }

        private void StopDelayShowCoroutine()
        {
            // Does nothing when no sequence is pending.
            if (_delayShowCoroutine != null)
            {
                StopCoroutine(_delayShowCoroutine);
                _delayShowCoroutine = null;
            }
        }

        /// <summary>
        /// Returns false and leaves both fields unchanged if the state already equals newState or
        /// the Animator or Canvas is missing; otherwise it applies the flags and returns true. None
        /// has no case, so a switch to None records the state without touching either component.
        /// </summary>
        private bool ChangeState(State newState)
        {
            if (_state == newState) return false;

            // check things
            if (_animator == null) return false;
            if (_canvas == null) return false;

            _prevState = _state;
            _state = newState;
            switch (_state)
            {
                case State.Off:
                {
                    _animator.enabled = false;
                    _canvas.enabled = false;
                    break;
                }
                case State.PreShow:
                {
                    _animator.enabled = false;
                    _canvas.enabled = false;
                    break;
                }
                case State.Paused:
                {
                    // Leaves the Animator's enabled flag as it is, so resuming to Showing only
                    // needs to re-enable the Canvas.
                    _canvas.enabled = false;
                    break;
                }
                case State.Showing:
                {
                    _animator.enabled = true;
                    _canvas.enabled = true;
                    break;
                }
                case State.PostShow:
                {
                    _animator.enabled = false;
                    _canvas.enabled = false;
                    break;
                }
            }

            return true;
        }
    }
}
