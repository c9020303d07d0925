#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.
using System;
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.DialogueSystemV2;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Ui.Text;
using Playful.SuperLucky.Data;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.WorldMap;
using Playful.SuperLucky.DownloadableContent;
using Playful.SuperLucky.UnlockTracking;
using Playful.SuperLucky.Input;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using Playful.Unity.Debug;
using Playful.Unity.Storage;
using Playful.Unity.Audio;
using UnityEngine.SceneManagement;
using Playful.SuperLucky.Effects;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Playful.SuperLucky.Ui
{
	/// <summary>
	/// Persistent loading overlay. Show fades in over the current scene, Hide fades it out; only
	/// one instance survives scene loads.
	/// </summary>
	public class UiLoadingScreen : MonoBehaviour
	{
		// In seconds
		[SerializeField]
		private float _introFadeDuration = 1.0f;
		[SerializeField]
		private float _outroFadeDuration = 1.0f;
		[SerializeField]
		private float _imageRotationDegreesPerSecond = 15.0f;
		[SerializeField]
		private float _imageRotationMaxDegrees = 45.0f;

		[SerializeField]
		private float _timeToChangeTip = 20.0f;
		[SerializeField]
		private Image _spinningImage = null;
		[SerializeField]
		private LoadingTips _tips = null;
		[SerializeField]
		private Image _tipImage;
		[SerializeField]
		private TextMeshProUGUI _tipText;
		[SerializeField]
		private Localize _tipTextLoc;
		[SerializeField]
		private GameObject _tipContentRoot = null;
		[SerializeField]
		private GameObject _bootstrapperContentRoot = null;
		[SerializeField]
		private GameObject _hubTransitionContentRoot = null;
		[SerializeField]
		private Image _hubTransitionImage = null;
		[SerializeField]
		private Image _hubTransitionFadeOverlay;

		[SerializeField]
		private HubTransitionChapterImagePair[] _hubTransitionChapterImagePairs = null;
		[Serializable]
		private class HubTransitionChapterImagePair
		{
			public string TargetLevelname;
			public string TransitionTexturePath;
		}

		/// <summary>
		/// Never changed from Clockwise in the shown code, so the image keeps turning one way and
		/// the max-degree limits are not applied.
		/// </summary>
		private eImageRotationState _imageRotationState;
		public Vector3 ImageRotationMin { get { return Vector3.forward * -_imageRotationMaxDegrees; } }
		public Vector3 ImageRotationMax { get { return Vector3.forward * _imageRotationMaxDegrees; } }
		private Vector3 _updateImageRotationEular = Vector3.zero;
		private enum eImageRotationState
		{
			Clockwise,
			CounterClockwise,
		}

		public static UiLoadingScreen Instance { get; private set; }
		private Coroutine _showCoroutine = null;
		private Coroutine _hideCoroutine = null;
		private float _changeTipTimer = 0.0f;
		public string CurrentHubTransitionLevelName
		{
			get;
			set;
		}
		private Coroutine _hubShowCoroutine = null;

		/// <summary>
		/// A second copy destroys itself, so the first instance stays the one Show and Hide act on
		/// across scene loads.
		/// </summary>
		private void Awake()
		{
			if (Instance != null)
			{
				DebugPlayful.LogErrorFormat("Destroying duplicate UiLoadingScreen instance '{0}', we're already using '{1}'", name, Instance.name);
				Destroy(gameObject);
				return;
			}

			Instance = this;
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>
		/// Stays active if Show or Hide ran before Start, so a load begun in the first frame is not
		/// hidden.
		/// </summary>
		private void Start()
		{
			// Turn ourself off by default
			// Have to do all this junk because if we don't wait for components to wake/start first and liberal calls to gameObject.SetActive don't work(???)
			if (_showCoroutine == null && _hideCoroutine == null)
			{
				gameObject.SetActive(false);
			}
		}

		private void Update()
		{
			UpdateImageRotation();
			UpdateTip();
		}

		/// <summary>
		/// Uses unscaled time so the image keeps turning while game time is stopped during a load.
		/// At 15 degrees a second, one second adds 15 degrees.
		/// </summary>
		private void UpdateImageRotation()
		{
			if (_spinningImage == null)
			{
				return;
			}

			Vector3 RotationDirection = _imageRotationState == eImageRotationState.Clockwise ? Vector3.forward * -1.0f : Vector3.forward * 1.0f;
			Vector3 rotationAmount = RotationDirection * _imageRotationDegreesPerSecond * Time.unscaledDeltaTime;
			_updateImageRotationEular += rotationAmount;
			Quaternion newRotation = Quaternion.Euler(_updateImageRotationEular);
			_spinningImage.rectTransform.rotation = newRotation;
		}

		/// <summary>
		/// Counts with scaled deltaTime, so tips stop changing when game time is stopped. A fresh
		/// tip is picked only after the timer reaches zero.
		/// </summary>
		private void UpdateTip()
		{
			_changeTipTimer -= Time.deltaTime;
			if (_changeTipTimer <= 0.0f)
			{
				SelectRandomTip();
			}
		}

		private void ResetImageRotation()
		{
			if (_spinningImage == null)
			{
				return;
			}

			_updateImageRotationEular = Vector3.zero;
			_spinningImage.rectTransform.rotation = Quaternion.Euler(_updateImageRotationEular);
		}

		/// <summary>
		/// Calls made while a show runs wait on the same coroutine rather than starting a second
		/// one.
		/// </summary>
		public IEnumerator Show()
		{
			if (_showCoroutine != null)
			{
				yield return _showCoroutine;
			}
			else
			{
				_showCoroutine = StaticCoroutine.Do(ShowRoutine());
				yield return _showCoroutine;
			}
		}

		/// <summary>
		/// Returns at once when the screen is already off and no show is under way, so no fade is
		/// requested for nothing.
		/// </summary>
		public IEnumerator Hide()
		{
			// If already off, skip
			// (Are you sure this doesn't break anything if we don't do it?  Needed for the switch to LoadingScreenContainer!)
			if (!gameObject.activeSelf && _showCoroutine == null)
			{
				yield break;
			}

			if (_hideCoroutine != null)
			{
				yield return _hideCoroutine;
			}
			else
			{
				_hideCoroutine = StaticCoroutine.Do(HideRoutine());
				yield return _hideCoroutine;
			}
		}

		/// <summary>
		/// The text and image only change when the line has a translation, but the timer restarts
		/// either way, so a missing line is retried after _timeToChangeTip.
		/// </summary>
		private void SelectRandomTip()
		{
			if (_tips == null)
			{
				DebugPlayful.LogError("UILoadingScreen - no tip asset set");
				return;
			}

			TipInfo tipItem = _tips.GetNextTip();
			if (tipItem == null)
			{
				DebugPlayful.LogError("UILoadingScreen - no tip item from tips");
				return;
			}

			string tipTranslated, spanishTexture;

			if (DialogueLineManager.TryGetTranslatedLine(tipItem.LocIDText, out tipTranslated, out spanishTexture))
			{
				_tipText.text = tipTranslated;

				_tipImage.sprite = tipItem.Image;
			}
			
			_changeTipTimer = _timeToChangeTip;
		}

		/// <summary>
		/// Match ignores case. Returns null when no pair matches, which leaves the hub image blank.
		/// </summary>
		private Sprite GetTransitionScreenForLevelName(string levelName)
		{
			foreach (HubTransitionChapterImagePair pair in _hubTransitionChapterImagePairs)
			{
				if (pair.TargetLevelname.ToLowerInvariant().Equals(levelName.ToLowerInvariant()))
				{
					return ResourceLoader.Load<Sprite>(pair.TransitionTexturePath);
				}
			}

			return null;
		}

		/// <summary>
		/// Order matters: fade the game out, set which content is shown, switch on, then release
		/// the fade so the loading screen is what fades in.
		/// </summary>
		private IEnumerator ShowRoutine()
		{
			// If we're interrupted, halt the hide coroutine
			if (_hideCoroutine != null)
			{
				StopCoroutine(_hideCoroutine);
				_hideCoroutine = null;
			}

			PlayfulAudio.PostEventAt("LevelExit", Vector3.zero);
			// No global fade is used while the bootstrapper scene is loaded.
			bool isBootstrapperLoad = SceneManager.GetSceneByName("BootstrapperHeavyLifting").IsValid();

			// Given the nature of a hub transition (potentially loading two unloaded screens and just existing for a split second), we're choosing to just not blend out and transition in,
			//  which the loading screen will handle for us.
			bool isHubTransitionLoad = !string.IsNullOrEmpty(CurrentHubTransitionLevelName) && !isBootstrapperLoad;
			if (!isBootstrapperLoad)
			{
				yield return GlobalFadeController.RequestFadeOut(this);

				// HACK: The "Texture Unloading/Unload Unused Assets" of a scene that's not loaded takes ~0.5 seconds, and actually causes a hitch noticeable during blending out
				//  (series of checks by a scene loaded in API causes around 15-20 asset checks one per frame).
				// What we do here is estimate if we're loading a new scene that isn't loaded in and pause for one second before initiating the load.
				if (Game.IsSceneForLoadingScreenWaitHack)
				{
					yield return new WaitForSecondsRealtime(1.0f);
				}
			}

			if (isHubTransitionLoad)
			{
				// The level name is cleared after use, so only the next load shows this backdrop.
				_hubTransitionImage.sprite = GetTransitionScreenForLevelName(CurrentHubTransitionLevelName);
				FadeInHubTransition();

				// Clear the next load!
				CurrentHubTransitionLevelName = string.Empty;
			}
			
			// Detect if we want to show the custom black screen for the loading screen (every time the intro cinematic is scene)
			bool isNewGameLoad = SuperLuckyRecordManager.Instance != null && SuperLuckyRecordManager.Instance.GlobalBlackboard != null && !SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue("Intro_Finished");
			bool isIntroCinematicLoad = SceneManager.GetSceneByName("LW_Intro_Cinematic").IsValid();
			bool shouldShowBlackScreen = isNewGameLoad || isIntroCinematicLoad;

			// Disable text content and rotate image, if the bootstrapper scene is being loaded
			_bootstrapperContentRoot.SetActive(isBootstrapperLoad && !shouldShowBlackScreen);
			_hubTransitionContentRoot.SetActive(isHubTransitionLoad && !shouldShowBlackScreen);
			_tipContentRoot.SetActive(!isBootstrapperLoad && !isHubTransitionLoad && !shouldShowBlackScreen);

			// The font follows the current language each time, because the language may change
			// between loads.
			_tipText.font = LocalizationManager.GetCurrentFont();

			TextShaderSwapper swapper = _tipText.GetComponent<TextShaderSwapper>();
			if (swapper != null)
			{
				swapper.UpdateTexts();
			}

			// Turn ourself on
			gameObject.SetActive(true);

			ResetImageRotation();
			SelectRandomTip();
			
			// Do our fadeout here for load.
			if (!isBootstrapperLoad)
			{
				// HACK: Update Tip Dialog Check (once SW pass is done, she wants this)
				Transform bannerTransform = _tipContentRoot.transform.Find("TipDialogBackground");
				Image bannerImg = (bannerTransform != null) ? bannerTransform.GetComponent<Image>() : null;
				Sprite hackSprite = ResourceLoader.Load("Assets/SuperLucky/Bundles/HackBundle/Tooltips_Text_BannerNEW.png", typeof(Sprite)) as Sprite;
				if (hackSprite != null && bannerImg != null)
				{
					bannerImg.sprite = hackSprite;
				}

				yield return GlobalFadeController.ReleaseFadeOut(this);
			}

			// Turned on only once the screen is visible; HideRoutine turns it off first.
			GameConfiguration.EnableCpuLoadingBoostMode(true);

			_showCoroutine = null;
		}

		/// <summary>
		/// Stops any show still running so it cannot switch the screen back on after this hide.
		/// </summary>
		private IEnumerator HideRoutine()
		{
			// If we're interrupted from show, remove ourself
			if (_showCoroutine != null)
			{
				StaticCoroutine.Cancel(_showCoroutine);
				_showCoroutine = null;
				// The stopped show no longer releases the fade it requested.
				GlobalFadeController.ReleaseFadeOutFireAndForget(this);
			}
			GameConfiguration.EnableCpuLoadingBoostMode(false);
			// Switching off happens under a full fade, so the next scene appears by the fade
			// release and not by a sudden cut.
			yield return GlobalFadeController.RequestFadeOut(this);
			PlayfulAudio.PostEventAt("LevelEnter", Vector3.zero);
			gameObject.SetActive(false);
			
			// Clean up!
			_hideCoroutine = null;
			yield return GlobalFadeController.ReleaseFadeOut(this);
			
			_hubTransitionImage.sprite = null;
		}

		private void FadeInHubTransition()
		{
			if (_hubShowCoroutine != null)
			{
				StopCoroutine(_hubShowCoroutine);
			}
			_hubShowCoroutine = StaticCoroutine.Do(ShowHubTransition());
		}
		/// <summary>
		/// Fades over frames, not seconds: with 10 frames the overlay's alpha falls by 0.1 each
		/// frame and is gone after ten frames, however long they take.
		/// </summary>
		private IEnumerator ShowHubTransition()
		{
			_hubTransitionFadeOverlay.gameObject.SetActive(true);
			Color transitionImageColor = _hubTransitionFadeOverlay.color;
			transitionImageColor.a = 1.0f;

			int initialFrame = Time.frameCount;
			const float framesToFadeOver = 10.0f;
			while(transitionImageColor.a > 0.0f)
			{
				transitionImageColor.a = Mathf.Lerp(1.0f, 0.0f, (Time.frameCount - initialFrame) / framesToFadeOver);
				_hubTransitionFadeOverlay.color = transitionImageColor;

				yield return null;
			}

			_hubTransitionFadeOverlay.gameObject.SetActive(false);
			_hubShowCoroutine = null;
		}
	}
}
