using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using I2.Loc;
using Playful.SuperLucky;
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.UserManagement;
using Playful.Unity.Audio;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using TMPro;
using UnityEngine;
using BinkPlugin;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace Playful.Unity.Bink
{
	using Bink = BinkPlugin.Bink;

	/// <summary>
	/// Plays the cinematic's clip list in order through Bink and shows frame-timed subtitles, then
	/// unlocks the prologue achievement (intro only) and loads the next scene. At most one intro
	/// and one outro instance are reachable through the static properties.
	/// </summary>
	public class BinkUnityCinematic : MonoBehaviour
	{
		/// <summary>
		/// Value of Bink.Info.PlaybackState once the clip has finished; Update then closes the
		/// movie and advances to the next clip.
		/// </summary>
		private const uint BinkPlaybackDone = 3u;

		[SerializeField] private List<VideoClipDefinition> _videosToShowWithSubtitles = new List<VideoClipDefinition>();
		[SerializeField] private Canvas _subtitleScreenCanvas;
		[SerializeField] private TextMeshPro _subtitleText;
		[SerializeField] private Localize _subtitleTextLoc;
		[SerializeField] private CinematicVideoType _videoType;
		[SerializeField] private int _loopCount = 1;
		[SerializeField] private DrawStyles drawStyle;
		[SerializeField] private int _layerDepth;

		[SerializeField] private Vector2 _destinationUpperLeft = new Vector2(0f, 0.0f);
		[SerializeField] private Vector2 _destinationLowerRight = new Vector2(1f, 1f);

		[SerializeField] private Vector2 _destinationUpperLeftClamp = new Vector2(-1, -1);
		[SerializeField] private Vector2 _destinationLowerRightClamp = new Vector2(-1, -1);

		// desired buffering type
		[SerializeField] private Bink.BufferingTypes ioBuffering;
		// the sound track we want to hear
		[SerializeField] private Bink.SoundTrackTypes _soundOutput = Bink.SoundTrackTypes.SndSimple;
		// if we want to reserve extra tracks, this is the starting point
		[SerializeField] private int _soundTrackOffset;
		// this color is used to clear the movie texture when no blit helper is present
		[SerializeField] private Color _initialClearColor = Color.black;
		[SerializeField] private bool _loadNextLevelAfterSequence;
		[SerializeField] private string _nextLevelToLoad;
		[SerializeField] private bool _dynamicallyScaleCanvas;
		[SerializeField] private Vector2 _dynamicallyScaledCanvasRefResolution = new Vector2(1280f, 720f);

		private IntPtr _binkHandle;
		private Bink.Info _binkInfo;
		private bool _forceSubtitles;
		private bool _cancelVideo;
		/// <summary>
		/// Negative means no texture failure is being timed; otherwise it holds the
		/// realtimeSinceStartup value of the first failure.
		/// </summary>
		private float _firstTimeGetMovieTextureFailed = -1f;

		private uint _audioHandle;

		// the index in _videosToShowWithSubtitles
		private int _currentVideoIndex;
		/// <summary>
		/// Index into the current clip's Subtitles. It only moves forward within a clip and starts
		/// again at 0 when PlayBink starts a clip; Clear does not reset it.
		/// </summary>
		private uint _currentVideoSubtitleIndex;
		private bool _subtitleOn;

		private float _binkClipWidth;
		private float _binkClipHeight;

		private BinkBlitBeforeTransparent _blitHelper;

		public static BinkUnityCinematic IntroInstance { get; private set; }
		public static BinkUnityCinematic OutroInstance { get; private set; }

		/// <summary>
		/// Does nothing for Undefined or when no instance of that type has run Awake. Clear runs
		/// before playback, so the list always starts again at the first clip.
		/// </summary>
		public static void Play(CinematicVideoType videoType)
		{
			BinkUnityCinematic instance = null;
			switch (videoType)
			{
				case CinematicVideoType.Undefined:
					break;
				case CinematicVideoType.Intro:
					instance = IntroInstance;
					break;
				case CinematicVideoType.Outro:
					instance = OutroInstance;
					break;
				default:
					throw new NotImplementedException(videoType.ToString());
			}

			if (instance != null)
			{
				PlayfulAudio.PostEvent("Level_Transition_Fade_In");
				instance.Clear();
				instance.PlayCurrentVideo();
			}
		}

		[Serializable]
		public class SubtitleEntry
		{
			public string StringToDisplay;
			public uint StartFrame;
			public uint EndFrame;

			public bool IsValid
			{
				// Empty ranges, such as StartFrame equal to EndFrame, and blank strings are
				// ignored by OnFrameReady. They also stop the index from advancing, so later
				// entries are never shown.
				get { return StartFrame < EndFrame && !string.IsNullOrEmpty(StringToDisplay); }
			}
		}

		[Serializable]
		public class VideoClipDefinition
		{
			/// <summary>
			/// Keeps data that was serialized under the old field name.
			/// </summary>
			[FormerlySerializedAs("VideoToShow")]
			public string VideoToShow4k;
			public string VideoToShow1080p;

			public bool RestrictToSpecialSku;

			public bool MuteAudio;

			public string WiseAudioTrack;

			public PlayableDirector SubtitleTimeline;

			public List<SubtitleEntry> Subtitles;

			public bool HasSubtitles
			{
				get { return SubtitleTimeline != null || (Subtitles != null && Subtitles.Count > 0); }
			}
		}

		private enum DrawStyles
		{
			OverlayFillScreenWithAspectRatio = 0,
			OverlayFillScreen = 1,
			OverlayOriginalMovieSize = 2,
		}

		/// <summary>
		/// Returns null once the index is past the end of the list. PlayCurrentVideo treats that
		/// null as the end of the sequence.
		/// </summary>
		VideoClipDefinition GetCurrentVideoClip()
		{
			if (_videosToShowWithSubtitles == null)
				return null;
			if (_currentVideoIndex >= _videosToShowWithSubtitles.Count)
				return null;

			return _videosToShowWithSubtitles[_currentVideoIndex];
		}

		SubtitleEntry GetCurrentSubtitle()
		{
			VideoClipDefinition videoClip = GetCurrentVideoClip();

			if (videoClip == null)
				return null;

			int currentVideoSubtitleIndex = (int)_currentVideoSubtitleIndex;

			// Subtitles must be non-null here; a clip that only uses SubtitleTimeline would throw.
			if(currentVideoSubtitleIndex >=  videoClip.Subtitles.Count)
				return null;

			return videoClip.Subtitles[currentVideoSubtitleIndex];
		}

		/// <summary>
		/// Registers this instance for static Play. If two objects share a type, the last one to
		/// wake wins.
		/// </summary>
		private void Awake()
		{
			switch (_videoType)
			{
				case CinematicVideoType.Intro:
					IntroInstance = this;
					break;
				case CinematicVideoType.Outro:
					OutroInstance = this;
					break;
			}
		}

		/// <summary>
		/// Clears the slot even when another instance has since taken it.
		/// </summary>
		private void OnDestroy()
		{
			switch (_videoType)
			{
				case CinematicVideoType.Intro:
					IntroInstance = null;
					break;
				case CinematicVideoType.Outro:
					OutroInstance = null;
					break;
			}
		}

		void Start()
		{
			// Need to initialize blitHelper
			if(SubtitlesEnabled() && _subtitleText != null && _subtitleScreenCanvas != null)
			{
				_subtitleText.sortingOrder = _subtitleScreenCanvas.sortingOrder + 1; // put it infront of the CinematicScreen
				Camera cameraRef = _subtitleScreenCanvas.worldCamera;
				if(cameraRef != null)
				{
					// Blit needs to pre-clear the render texture before rendering; otherwise, it'll overlay in the
					// areas NOT covered by the video..
					_blitHelper = HelperFunctions.EnsureComponent<BinkBlitBeforeTransparent>(cameraRef.gameObject);
					BinkUnity.SetBlitOverride(_blitHelper);
				}
			}
		}

		bool IsPlaying()
		{
			return _binkHandle != IntPtr.Zero;
		}

		void Update()
		{
			if(!IsPlaying())
				return;

			// Drops playback right away on sign-out, without advancing to the next clip or loading
			// a scene.
			if (TitleScreen.UserWasSignedOut)
			{
				StopBink();
				return;
			}

			Bink.GetInfo(_binkHandle, ref _binkInfo);

			if (_binkInfo.PlaybackState == BinkPlaybackDone)
			{
				StopBink();
				PlayNextFile();
				return;
			}

			float uVupperLeft = _destinationUpperLeft.x;
			float vVupperLeft = _destinationUpperLeft.y;
			float uVlowerRight = _destinationLowerRight.x;
			float vVlowerRight = _destinationLowerRight.y;
			Vector2 viewportSize = BinkUnity.get_viewport_size();

			if(drawStyle == DrawStyles.OverlayFillScreenWithAspectRatio)
			{
				// Clip size as a fraction of the viewport. For example, 1920x1080 on 1280x1024
				// gives 1.5 by about 1.05; the larger value is normalised to 1, giving 1 by about
				// 0.70.
				uVlowerRight = _binkClipWidth / viewportSize.x;
				vVlowerRight = _binkClipHeight / viewportSize.y;

				if(uVlowerRight > vVlowerRight) 
				{
					// clip horizontal - scale vertically image may be cut off
					vVlowerRight /= uVlowerRight;
					uVlowerRight = 1.0f;
				}
				else 
				{
					// clip vertical - scale horizontaly image may be cut off
					uVlowerRight /= vVlowerRight;
					vVlowerRight = 1.0f; 
				}

				// center
				uVupperLeft = 0.5f*(1.0f - uVlowerRight);
				vVupperLeft = 0.5f*(1.0f - vVlowerRight);
				uVlowerRight += uVupperLeft;
				vVlowerRight += vVupperLeft;
			}
			else if(drawStyle == DrawStyles.OverlayOriginalMovieSize)
			{
				// Centres the clip at its native pixel size. Values fall outside 0..1 when the
				// clip is larger than the viewport.
				uVupperLeft = (viewportSize.x - _binkClipWidth)/(2 * viewportSize.x);
				vVupperLeft = (viewportSize.y - _binkClipHeight)/(2 * viewportSize.y);
				uVlowerRight = _binkClipWidth/viewportSize.x + uVupperLeft;
				vVlowerRight = _binkClipHeight/viewportSize.y + vVupperLeft;
			}

			// We don't need to clear because we're drawing on top of the already rendered subtitle movie.
			RenderTexture movieTexture = _blitHelper == null
											 ? BinkUnity.GetMovieTexture(_initialClearColor)
											 : BinkUnity.GetMovieTexture();

			IntPtr nativeTexPtr = BinkUnity.GetMovieTextureNativeTexPtr();

			if(movieTexture == null || nativeTexPtr == IntPtr.Zero)
			{
				HandleNullMovieTextureOnUpdate();
				return;
			}

			// A good frame resets the failure timer, so only 5 seconds of failures in a row cancel
			// the video.
			_firstTimeGetMovieTextureFailed = -1f;

			Bink.ScheduleToTexture(
				_binkHandle,
				uVupperLeft,
				vVupperLeft,
				uVlowerRight,
				vVlowerRight,
				_layerDepth,
				nativeTexPtr,
				(uint)movieTexture.width,
				(uint)movieTexture.height);

			{
				OnFrameReady(_binkInfo.FrameNum);
			}

			if(_dynamicallyScaleCanvas)
			{
				if(_subtitleScreenCanvas != null)
				{
					CanvasScaler scaler = _subtitleScreenCanvas.GetComponent<CanvasScaler>();
					if(scaler != null && _dynamicallyScaledCanvasRefResolution.x > 1f && _dynamicallyScaledCanvasRefResolution.y > 1f)
					{
						scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
						float aspectRatioTarget = _dynamicallyScaledCanvasRefResolution.x  / _dynamicallyScaledCanvasRefResolution.y;
						// Keeps subtitle size proportional to camera height. With a 1280x720
						// reference and a 1080-pixel-high camera, the scale is 1.5.
						scaler.scaleFactor = aspectRatioTarget * _subtitleScreenCanvas.worldCamera.pixelHeight / _dynamicallyScaledCanvasRefResolution.x;
					}
					else
					{
						Playful.Unity.Debug.DebugPlayful.LogError("To dynamically scale subtitles, a CanvasScaler must be present and _dynamicallyScaledRefResolution must be > 0");
					}
				}
			}
		}

		private void CancelVideo()
		{
			// Guards against running more than once. The flag stays set until Clear or
			// OnVideosFinished, and later clips check it to skip non-restricted videos.
			if(_cancelVideo)
				return;

			_cancelVideo = true;
			StopBink();
			PlayNextFile();
		}

		/// <summary>
		/// Called each frame the movie texture is unavailable. It cancels the rest of the sequence
		/// after 5 seconds of real time.
		/// </summary>
		private void HandleNullMovieTextureOnUpdate()
		{
			if(_firstTimeGetMovieTextureFailed < 0f)
			{
				_firstTimeGetMovieTextureFailed = Time.realtimeSinceStartup;
			}
			else
			{
				float elapsed = Time.realtimeSinceStartup - _firstTimeGetMovieTextureFailed;
				if(elapsed >= 5f)
				{
					_firstTimeGetMovieTextureFailed = -1f;
					CancelVideo();
				}
			}
		}

		private void OnFrameReady (uint frameIndex)
		{
			SubtitleEntry currentSubtitle = GetCurrentSubtitle();

			if(currentSubtitle == null)
				return;

			if(!currentSubtitle.IsValid)
				return;

			// since we don't really get much indication if things change And/Or the user disabled subtitles,
			// we'll just check during onFrameReady
			if(!SubtitlesEnabled ())
				return;

			// Two-state walk through the subtitle list: show an entry once StartFrame is reached,
			// then hide it and move to the next entry at EndFrame.
			if(!_subtitleOn)
			{
				if(frameIndex >= currentSubtitle.StartFrame)
				{
					SetSubtitle (currentSubtitle.StringToDisplay);
				}
			}
			else
			{
				if(frameIndex >= currentSubtitle.EndFrame)
				{
					ClearSubtitle ();
					_currentVideoSubtitleIndex++;
				}
			}
		}
		
		private void OnDisable() {
			StopBink();
		}

		/// <summary>
		/// Resets playback state but not the subtitle index or _subtitleOn. It also drops the
		/// handle without closing it.
		/// </summary>
		void Clear()
		{
			_cancelVideo = false;
			_audioHandle = 0;
			_binkHandle = IntPtr.Zero;
			_currentVideoIndex = 0;
			_firstTimeGetMovieTextureFailed = -1f;
		}

		bool SubtitlesEnabled()
		{
			return PersistentSettings.Instance.SubtitlesEnabled || _forceSubtitles;
		}

		public void PlayCurrentVideo()
		{
			string fileName = null;
			// Skips clips restricted to the special SKU on other SKUs, and skips regular clips
			// after a cancel. If nothing playable remains, the sequence finishes.
			while(true)
			{
				var videoClip = GetCurrentVideoClip();
				if(videoClip == null)
				{
					break;
				}
				else
				{
					if(videoClip.RestrictToSpecialSku && !GameConfiguration.Instance.IsRestrictedSKU)
					{
						_currentVideoIndex++;
						continue;
					}

					if(_cancelVideo && !videoClip.RestrictToSpecialSku)
					{
						// Don't play back regular videos if we're canceling them, but do play the special sku ones (these usually 
						// logo splash screens).
						_currentVideoIndex++;
						continue;
					}

					// Only the 1080p path is played; VideoToShow4k is not read here.
					fileName = videoClip.VideoToShow1080p;
					PlayBink(videoClip, fileName);
					return;
				}
			}

			DebugPlayful.LogErrorFormat("OnVideosFinished!");
			OnVideosFinished();
		}

		public void PlayNextFile()
		{
			// Must follow StopBink, because PlayBink returns early while a handle is open.
			++_currentVideoIndex;
			PlayCurrentVideo();
		}

		void OnVideosFinished()
		{
			// if we happen to press skip, we want to also be prepared to totally cancel the rest of the game
			_cancelVideo = false;

			if(_loadNextLevelAfterSequence)
			{
				bool loadTitleScreen = false;
				// check if needed for a special case to remove the intro flag (after the user performed the required first time actions)
				if(SuperLuckyRecordManager.Instance != null && SuperLuckyRecordManager.Instance.GlobalBlackboard != null && _videoType == CinematicVideoType.Intro) 
				{
					// The user not seeing the intro video is also skipping the prologue achievement, so unlock it now.					
					IAchievementHandler achievements = TypeRegistry.Resolve<IAchievementHandler>();
					if(achievements != null)
					{
						string achievementID = AchievementTable.AchievementIdToString(AchievementTable.Achievements.ACH_PROLOGUE);
						achievements.UnlockAchievement(achievementID);
					}
					
					// Reads the flag before setting it, so only the second and later intro
					// completions return to the title screen.
					loadTitleScreen = SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue("Intro_Finished");
					SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool("Intro_Finished", true, this);
				}

				if(loadTitleScreen)
				{
					if(GameHook.Instance != null)
						GameHook.Instance.LoadScene("TitleScreen", GameHook.LoadType.Start);
				}
				else
				{
					if(!string.IsNullOrEmpty(_nextLevelToLoad))
					{
						if(_nextLevelToLoad == "CreditsFinal")
						{
							// Waits 2 seconds before loading the credits scene. StopBink leaves
							// audio running for this level, so the track can play through.
							HelperFunctions.DelayAction(this, () =>
							{
								if(GameHook.Instance != null)
									GameHook.Instance.LoadScene(_nextLevelToLoad, GameHook.LoadType.Start);
							}, 2f);
						}
						else
						{
							if(GameHook.Instance != null)
								GameHook.Instance.LoadScene(_nextLevelToLoad, GameHook.LoadType.Start);
						}
					}
					else
					{
						if(GameHook.Instance != null)
							GameHook.Instance.LoadNextLevel(GameHook.LoadType.Start);
					}
				}
			}
		}
		#region BINK_WRAPPERS
		/// <summary>
		/// Call to open and start playing a movie file.
		/// </summary>
		/// <param name="fileName">Name of the movie file to play</param>
		public void PlayBink(VideoClipDefinition videoClipDef, string fileName)
		{
			// Ignores the call while a movie is open. Callers must StopBink first.
			if (IsPlaying())
				return;

			// reset the audioHandle to invalid
			_audioHandle = 0;
			// each clip shows its own subtitles from the first
			_currentVideoSubtitleIndex = 0;
			_subtitleOn = false;

			// An empty name opens nothing, so the sequence moves on to the next clip below.
			if (fileName.Length > 0)
			{
				string directoryPath;
				ulong offset = 0;

				// On Android the movie is read from inside the data path at a file offset
				if (Application.platform == RuntimePlatform.Android)
				{
					directoryPath = Application.dataPath;
					// The Android path is the data path itself; the movie is found at a byte
					// offset inside it.
					offset = Bink.GetFileOffset(directoryPath, fileName);
				}
				else
				{
					// On other platforms the movie is loaded from the streaming assets folder
					directoryPath = Path.Combine(Application.streamingAssetsPath, fileName);
				}
				
				Bink.SoundTrackTypes soundOutput = _soundOutput;
				if(videoClipDef.MuteAudio)
				{
					soundOutput = Bink.SoundTrackTypes.SndNone; // override and use silent backing
				}

				// Open the bink movie
				_binkHandle = Bink.Open(directoryPath, soundOutput, _soundTrackOffset, ioBuffering, offset);
				
				if (_binkHandle == IntPtr.Zero)
				{
					// on non successful attempts we query the error string and write it to the debug log, this is helpful for debugging
					string err = Bink.GetError();
					UnityEngine.Debug.LogErrorFormat("Bink Movie Open Error: {0}", err);
				}
				else
				{
					// determine the clip width and height so we can scale the movie width and height to fit the clip
					Bink.GetInfo(_binkHandle, ref _binkInfo);

					_binkClipWidth = _binkInfo.Width;
					_binkClipHeight = _binkInfo.Height;

					// set the loop value
					Bink.Loop(_binkHandle, (uint)_loopCount);

					if(!string.IsNullOrEmpty(videoClipDef.WiseAudioTrack))
					{
						_audioHandle = PlayfulAudio.PostEvent(videoClipDef.WiseAudioTrack);// post the wise event for audio
					}
				}
			}

			// Update only advances while a movie is open, so with none open the sequence moves on here.
			if (_binkHandle == IntPtr.Zero)
			{
				PlayNextFile();
				return;
			}

			// Reset the subtitle if it's bound
			if (_subtitleText != null)
			{
				_subtitleText.text = string.Empty;
				Localize localize = _subtitleText.GetComponent<Localize>();
				if(localize != null)
				{
					localize.FinalTerm = string.Empty;
				}
			}

			if (SubtitlesEnabled() && videoClipDef.SubtitleTimeline != null)
			{
				videoClipDef.SubtitleTimeline.Play();
			}

			// On all platforms we need to prepare for a new bink clip
			BinkUnity.PrepareForNewBink();
		}
		
		/// <summary>
		/// Call to pause and unpause the video. 
		/// </summary>
		/// <param name="pause">true pauses the video, false resumes it</param>
		public void PauseBink(bool pause)
		{
			if (_binkHandle != IntPtr.Zero)
			{
				// Bink takes -1 to pause and 0 to resume.
				Bink.Pause(_binkHandle, pause ? -1 : 0);
			}
		}

		/// <summary>
		/// Call to close the Bink Movie, we currently own.
		/// </summary>
		private void StopBink()
		{
			// close the movie if allocated
			if (_binkHandle != IntPtr.Zero)
			{
				Bink.Close(_binkHandle);
			}

			_binkHandle = IntPtr.Zero;

			// Have to set the screen in which the camera will be rendered back to null, otherwise we'll get a 'target_texture' errors;
			// It would be compelling to leave it be because we can't even detect if the screen is valid here- but, we shouldn't; meaning,
			// it shouldn't be rendered into .. ever..
			if(_subtitleScreenCanvas != null && _subtitleScreenCanvas.worldCamera != null)
			{
				// Detaches the camera from the texture that is freed below.
				_subtitleScreenCanvas.worldCamera.targetTexture = null;
			}

			// free the render texture
			BinkUnity.FreeRenderTexture();

			// Credits audio is left playing across the scene change.
			if (_audioHandle != 0 && _nextLevelToLoad != "CreditsFinal")
			{
				PlayfulAudio.Stop(_audioHandle);
			}

			// make sure we don't stop a later playing event
			_audioHandle = 0;
		}
		#endregion
		
		private void ClearSubtitle()
		{
			_subtitleText.SetText (string.Empty);
			_subtitleOn = false;
		}

		private void SetSubtitle(string subtitle)
		{
			_subtitleTextLoc.SetTerm (subtitle);
			_subtitleOn = true;
		}
	}
}
