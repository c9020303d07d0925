/*
 * A button that takes the player to a chapter's hub scene. Awake removes a button with no chapter
 * name in hub scenes. Start checks whether the named chapter is unlocked, or the current region
 * when no name is set. A locked named chapter is only disabled, while a locked current region
 * removes the button. A click loads the hub level directly inside a hub scene and otherwise asks
 * for confirmation in a dialogue first. The load itself resolves the scene name through the world
 * map manager and reloads through GameHook.
 */
using System;
using Playful.Events;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using Playful.Unity.Storage;
using UnityEngine;
using Playful.SuperLucky.UnlockTracking;
using Playful.SuperLucky.Gameplay.GameProgress;
using UnityEngine.SceneManagement;

namespace Playful.SuperLucky.UI
{
    public class UIChapterSelectButton : UIButton
    {
        /// <summary>
        /// Localization terms for the confirmation dialogue's header, body and button labels.
        /// </summary>
        private const string DestructiveActionHeaderDescLocTerm = "dialog_warning";
        private const string DestructiveActionDescLocTerm       = "Menu_Warning";
        private const string CancelLocTerm                      = "dialog_no";
        private const string ConfirmLocTerm                     = "dialog_yes";

        [SerializeField]
        [Tooltip("Ex: chapter_a, chapter_b, etc")]
        private string _chapterName;

        [SerializeField]
        private GameObject _previewGameObject;

        public  GameObject PreviewGameObject => _previewGameObject;

        /// <summary>
        /// Built in Start, so unlock state is only known after Start has run.
        /// </summary>
        private GameProgressRequirement _unlockRequirement;

        /// <summary>
        /// Runs before Start, so an unnamed button in a hub scene is gone before any unlock check
        /// or event registration.
        /// </summary>
        private void Awake()
        {
            if (string.IsNullOrEmpty(_chapterName))
            {
                if (GameConfiguration.IsHubScene(SceneManager.GetActiveScene().name))
                {
                    Destroy(gameObject);
                }
            }
        }

        protected override void Start()
        {
            base.Start();
            
            Events.RegisterEventHandler<UISelectAttemptEvent>(OnSelectAttemptEvent);

            _unlockRequirement = new GameProgressRequirement();
            _unlockRequirement.RequirementType = GameProgressRequirement.GameProgressRequirementType.UnlockedChapter;

            if (!string.IsNullOrEmpty(_chapterName))
            {
                _unlockRequirement.ChapterName = _chapterName;
                // A locked named chapter stays visible but cannot be used; Disabled then makes
                // OnClick return early.
                if (!_unlockRequirement.IsRequirementComplete())
                {
                    DisableButton(true);
                }
            }
            else
            {
                // Not assigned, use the current chapter name. Or delete if not unlocked!
                var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
                // Without the manager there is no region to check, so the button removes itself.
                // The return keeps the null manager from being used below.
                if (worldMapManager == null)
                {
                    DebugPlayful.LogError("ChapterNode.DeriveSceneName: IWorldMapManager is null!");
                    Destroy(gameObject);
                    return;
                }
                _unlockRequirement.ChapterName = worldMapManager.GetCurrentRegionId();
                if (!_unlockRequirement.IsRequirementComplete())
                {
                    // The current region is locked, so the button is removed rather than disabled.
                    Destroy(gameObject);
                }
            }
        }

        private void OnSelectAttemptEvent(UISelectAttemptEvent e)
        {
        }

        /// <summary>
        /// base.OnClick runs before the Disabled check, so even a disabled button plays its click
        /// sound and updates seen-unlock tracking.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();
            
            if (Disabled)
            {
                return;
            }

            if (GameConfiguration.IsHubScene(SceneManager.GetActiveScene().name))
            {
                // Don't show the dialog box in the hub!
                OnLoadHubLevelConfirm();
                return;
            }

            // Only one dialogue may be open; a second click while one is showing only logs an
            // error.
            if (UiDialogueBox.IsDialogueActive())
            {
                DebugPlayful.LogError("UIChapterSelectButton.OnClick - failed to display dlg as there is already one active");
                return;
            }
            
            // Confirming calls OnLoadHubLevelConfirm; no callback is passed for cancel.
            UiDialogueBox.ShowDialogue(
                DestructiveActionHeaderDescLocTerm,
                DestructiveActionDescLocTerm,
                ConfirmLocTerm, CancelLocTerm,
                OnLoadHubLevelConfirm);
        }

        /// <summary>
        /// Uses the explicit chapter's hub level when a name is set, otherwise the current
        /// region's. It returns an empty string when the manager is missing, and the caller treats
        /// that as failure.
        /// </summary>
        private string GetSceneName()
        {
            IWorldMapManager worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            if (worldMapManager == null)
            {
                DebugPlayful.LogError("ChapterNode.DeriveSceneName: IWorldMapManager is null!");
                return String.Empty;
            }

            LevelInfo levelInfo;
            if (!string.IsNullOrEmpty(_chapterName))
            {
                levelInfo = worldMapManager.GetRegionHubLevel(_chapterName);
            }
            else
            {
                levelInfo = worldMapManager.GetCurrentRegionHubLevelInfo();
            }

            return levelInfo.Scene;
        }

        private void OnLoadHubLevelConfirm()
        {
            if (GameHook.Instance == null)
            {
                DebugPlayful.LogError("ChapterNode.UseNode: No GameHook.Instance! Can't load hub!");
                return;
            }

            String sceneName = GetSceneName();
            if (String.IsNullOrEmpty(sceneName))
            {
                DebugPlayful.LogError("ChapterNode.UseNode: sceneName is null or empty");
                return;
            }

            // Registers this button as an input listener just before the reload starts.
            GlobalInputManager.AddListener(this);
            GameHook.Instance.LoadScene(sceneName, GameHook.LoadType.Reload);
        }
    }
}
