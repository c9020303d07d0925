/*
 * Menu button that loads a level when clicked, after checking whether that level is unlocked and,
 * if configured, asking for confirmation. OnClick refreshes the target through UpdateUnlockStatus,
 * which may overwrite _levelName from the saved last-visited hub. It then plays a refusal sound,
 * offers a store dialog for missing DLC, shows a yes/no dialog, or goes straight to OnConfirm.
 * OnConfirm registers the button as an input listener, starts the camera fade and runs
 * LoadLevelSequence. That sequence can wait out a timeline, adds a time modifier to stop game
 * time, removes an enclosing pause screen and passes the scene name to GameHook.
 */
using System;
using System.Collections;
using UnityEngine;
using Playful.SuperLucky.DownloadableContent;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.WorldMap;
using Playful.SuperLucky.UnlockTracking;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Input;
using UnityEngine.SceneManagement;
using Playful.Unity.Audio;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Camera;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Playful.SuperLucky.Ui
{
	public class UILoadLevelOnClick : UIButton
	{
		[SerializeField]
		private UIList		_uiList = null;
		
		[SerializeField]
		private string		_levelName = "Level Name";

		[SerializeField]
		private GameHook.LoadType		_loadType = GameHook.LoadType.Reload;

		[SerializeField]
		private bool		_useSavedHub = false;

		[SerializeField]
		private bool		_linkToDlcIfLocked = false;

		[SerializeField]
		private string _descriptionLocTerm = "Menu_Warning";

		[SerializeField]
		private string _cancelLocTerm = "dialog_no";

		[SerializeField]
		private string _confirmLocTerm = "dialog_yes";

		[SerializeField]
		private bool _fadeOutOnLoad = true;
		[SerializeField]
		private float _fadeOutDuration = 0.75f;

		[SerializeField]
		private float _fadeOutDelay = 0.0f;

		[SerializeField]
		private LevelMeta _worldLevelMeta = null;
		[SerializeField]
		private UIWorldPreviewer _rightPreviewGameObjectReference = null;
		[SerializeField]
		private UIWorldPreviewer _leftPreviewGameObjectReference = null;

		[Header("Confirmation Dialogue Box")]
		[SerializeField]
		private bool _showConfirmationDialogue = false;
		[SerializeField]
		private bool _showConfirmationDialogueInHubs = false;
		[SerializeField]
		private PlayableDirector _timelineToPlayBeforeLoad;

		[SerializeField]
		private GameObject _customLockedImage = null;

		protected override void Start()
		{
			base.Start();
			
			// OnSelectEvent ignores events while this button lacks input focus, so only the
			// focused button refreshes the previewers.
			Events.RegisterEventHandler<UISelectEvent>(OnSelectEvent);
		}

		private void Awake()
		{
			// Subscribed in Awake and removed in OnDestroy, so a change in DLC entitlements
			// refreshes lock state and previews even while the object is disabled.
			DownloadableContentStateManager.OnEntitlementsChanged += UpdatePreviewObject;
		}

		private void OnDestroy()
		{
			DownloadableContentStateManager.OnEntitlementsChanged -= UpdatePreviewObject;
			GlobalInputManager.RemoveListener(this);	// Not sure if this is 100% safe, but I _really_ don't want to end up in some of-force controller state
		}

		private void OnEnable()
		{
			// Recomputed each time the button is enabled, which also refreshes _levelName when
			// _useSavedHub is set.
			UpdateUnlockStatus();
		}

		private void OnSelectEvent(UISelectEvent e)
		{
			if(!GlobalInputManager.HasFocus(this))
			{
				return;
			}

			if(e.Selected)
			{
				UpdatePreviewObject();
			}
		}

		private void UpdatePreviewObject()
		{
			UnlockableContentManager.UnlockResult result = UpdateUnlockStatus();
			// Any result other than Unlocked, including DlcNotAvailable, shows both previews as
			// locked.
			bool isLocked = result.Result != UnlockableContentManager.UnlockResultType.Unlocked;
			
			UpdatePreviewer(_rightPreviewGameObjectReference, isLocked);
			UpdatePreviewer(_leftPreviewGameObjectReference, isLocked);
		}

		private void UpdatePreviewer(UIWorldPreviewer previewer, bool isLocked)
		{
			if(previewer == null)
			{
				return;
			}

			// Without a level meta asset the previewer keeps its current text, material and
			// sprite; only the locked overlay and the animation are updated.
			if(_worldLevelMeta != null)
			{
				previewer.SetPreviewText(_worldLevelMeta.LevelInfo, true);
				previewer.SetPreviewMaterial(_worldLevelMeta.LevelInfo);
				previewer.SetFrontEndPreviewSprite(_worldLevelMeta.FrontEndSprite);
			}

			previewer.SetPreviewLockedCustom(_customLockedImage);
			previewer.StartAnimation(false);
			previewer.ShowPreviewLocked = isLocked;
		}

		private UnlockableContentManager.UnlockResult UpdateUnlockStatus()
		{
			// With _useSavedHub the target becomes the last visited hub if it is unlocked,
			// otherwise Chapter01_Hub_Skyworld if unlocked, else SC_GatheringGolems_01. Example:
			// an empty saved hub with Chapter01_Hub_Skyworld locked gives SC_GatheringGolems_01.
			// This path returns a default result without checking the chosen level.
			if (_useSavedHub && SuperLuckyRecordManager.Instance != null)
			{
				string levelName = SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.GetValue();
				if (String.IsNullOrEmpty(levelName) || UnlockableContentManager.Instance.GetUnlockStatus(levelName).Result != UnlockableContentManager.UnlockResultType.Unlocked)
				{
					if (UnlockableContentManager.Instance.GetUnlockStatus("Chapter01_Hub_Skyworld").Result == UnlockableContentManager.UnlockResultType.Unlocked)
					{
						_levelName = "Chapter01_Hub_Skyworld";
					}
					else
					{
						_levelName = "SC_GatheringGolems_01";
					}
				}
				else
				{
					_levelName = levelName;
				}
				return new UnlockableContentManager.UnlockResult(); // return default result because they're actually unlocked
			}

			// Also reached when SuperLuckyRecordManager.Instance is null; in that case _levelName
			// keeps its serialized value even if _useSavedHub is set.
			return UnlockableContentManager.Instance.GetUnlockStatus(_levelName);
		}

		protected override void OnClick()
		{
			UnlockableContentManager.UnlockResult result = UpdateUnlockStatus();

			// A teleport or reload already in progress blocks the click just like a locked level,
			// so the click does not start another load.
			if (Game.Teleporting || GameHook.ReloadingLevel || result.Result != UnlockableContentManager.UnlockResultType.Unlocked)
			{
				// The store dialog appears only for DlcNotAvailable with a reason term; confirming
				// it plays the click and opens the store page for _levelName. Other lock reasons
				// only play the refusal sound.
				if (_linkToDlcIfLocked && result.Result == UnlockableContentManager.UnlockResultType.DlcNotAvailable && !string.IsNullOrEmpty(result.ReasonTerm))
				{
					UiDialogueBox.ShowDialogue(result.ReasonTerm, _confirmLocTerm, _cancelLocTerm, OnConfirmDlc, OnCancel);
				}
				else
				{
					PlayfulAudio.PostEvent("UI_MODE_BUTTON_NOPE");
				}
				return;
			}

			// In hub scenes the dialog is skipped unless _showConfirmationDialogueInHubs is set; a
			// click while another dialog is open does nothing.
			if (_showConfirmationDialogue && (_showConfirmationDialogueInHubs || !GameConfiguration.IsHubScene(SceneManager.GetActiveScene().name)))
			{
				if (!UiDialogueBox.IsDialogueActive())
				{
					UiDialogueBox.ShowDialogue(_descriptionLocTerm, _confirmLocTerm, _cancelLocTerm, OnConfirm, OnCancel);
				}
			} else
			{
				OnConfirm();
			}
		}

		private void OnConfirmDlc()
		{
			// Play Storeclick.
			base.OnClick();

			// Direct the user to the Store page for something that will unlock what they want!
			UnlockableContentManager.Instance.ShowStorePageToUnlock(_levelName);
		}

		/// <summary>
		/// Starts the fade and returns the load sequence for the caller to run, skipping the unlock
		/// checks, click sound and input listener registration that OnConfirm performs.
		/// </summary>
		public IEnumerator ForceDoLevelLoad()
		{
			TryToFadeOutForLoad();
			return LoadLevelSequence();
		}

		private void OnConfirm()
		{
			base.OnClick();
			// OnDestroy removes this registration again.
			GlobalInputManager.AddListener(this);
			TryToFadeOutForLoad();
			StartCoroutine(LoadLevelSequence());
		}
		
		private IEnumerator LoadLevelSequence()
		{	
			if(_timelineToPlayBeforeLoad != null)
			{
				_timelineToPlayBeforeLoad.Play();
				float offsetFromEndToWaitBeforeLevelLoad = 0.0f;
				// From the title screen the load starts 0.75 seconds before the timeline ends; for
				// example, a 3-second timeline waits 2.25 seconds.
				if (String.Compare(GameScenesInterface.InternalLevelName, "TitleScreen", StringComparison.OrdinalIgnoreCase) == 0)
				{
					offsetFromEndToWaitBeforeLevelLoad = 0.75f;
				}
				yield return new WaitForSeconds((float)_timelineToPlayBeforeLoad.duration - offsetFromEndToWaitBeforeLevelLoad);
			}

			var pauseScreen = HelperFunctions.FindComponentUpwards<UIPauseScreen>(this, false);

			// Make sure the game time stops.
			TimeController.AddModifier(new GameObject(), 0, -1000);

			// The pause screen is looked up among this button's ancestors, so only a pause menu
			// containing this button is destroyed before the scene changes.
			if (pauseScreen != null)
			{
				Destroy(pauseScreen.gameObject);
			}

			if (_uiList != null)
			{
				_uiList.enabled = false;
			}

			// Patch for demo build that contains a different trigger.
			if(GameConfiguration.Instance.IsDemo)
			{
				// Demo builds ignore _levelName and _loadType and load the checkpoint manager's
				// active level with the Start load type.
				GameHook.Instance.LoadScene(CheckpointManager.ActiveLevelName, GameHook.LoadType.Start);
				yield break;
			}

			// HACK: Change new game target to the intro cinematic (no condition needed here, will run every time someone starts a new game)
			if(string.Compare(_levelName, "Chapter01_Hub_Skyworld", StringComparison.OrdinalIgnoreCase) == 0 && !SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue("Intro_Finished"))
			{
				_levelName = "LW_Intro_Cinematic";
			}

			GameHook.Instance.LoadScene(_levelName, _loadType);
		}

		private void OnCancel()
		{
		}

		/// <summary>
		/// Loading goes ahead whether or not a fade runs; false means fading is turned off or no
		/// CameraFadeController exists in the scene.
		/// </summary>
		private bool TryToFadeOutForLoad()
		{
			if (!_fadeOutOnLoad)
			{
				return false;
			}

			CameraFadeController fadeController = FindObjectOfType<CameraFadeController>();
			if (fadeController == null)
			{
				return false;
			}

			fadeController.FadeOut(_fadeOutDuration, _fadeOutDelay);
			return true;
		}

		public override bool HasUnseenUnlocks()
		{
			// The seen flag is keyed by this GameObject's name, so buttons with the same name
			// share it.
			return UnlockableContentManager.Instance.HasUnlockedContentFor(_levelName) && !UnlockableContentManager.Instance.HasElementSeenUnlock(gameObject.name);
		}

	}
}
