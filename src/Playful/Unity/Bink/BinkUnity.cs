/*
 * Plays an ordered list of Bink movie clips through the Bink plugin and advances to the next scene
 * when the list ends, if so configured. Start waits a few frames and an optional delay, then
 * PlayCurrentVideo picks the next eligible clip and PlayBink opens it. Each Update either advances
 * the sequence when the plugin reports the movie closed, or schedules the movie into a
 * RenderTexture shared by every instance. A single static end-of-frame coroutine, started once
 * through PrepareForNewBink, asks the plugin to process and draw, then blits that texture to the
 * active target. StopBink closes the handle, frees the shared texture and flags one more
 * end-of-frame pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using BinkPluginBinding = BinkPlugin.Bink;
using DebugPlayful = Playful.Unity.Debug.DebugPlayful;

using Playful.SuperLucky.Global;

namespace Playful.Unity.Bink
{
    /// <summary>
    /// This class wraps the low-level API calls to the Bink plugin in some more friendly and object-oriented calls.
    /// </summary>
    public class BinkUnity:MonoBehaviour
    {
        /// <summary>
        /// Chooses how Update maps the clip into normalized screen coordinates before scheduling
        /// it.
        /// </summary>
        [SerializeField]
        DrawStyles drawStyle = DrawStyles.OverlayFillScreenWithAspectRatio;

        /// <summary>
        /// Passed unchanged to ScheduleToTexture as the draw depth of this movie.
        /// </summary>
        [SerializeField]
        int _layerDepth = 0;

        [SerializeField]
        private BinkPluginBinding.BufferingTypes ioBuffering;

        /// <summary>
        /// Passed to Open as the sound track offset for every clip this component opens.
        /// </summary>
        [SerializeField]
        private int _soundTrackOffset = 0;

        [SerializeField]
        private bool _loadNextLevelAfterSequence;

        [SerializeField]
        private List<VideoClipDefinition> _videosToShowWithSubtitles = new List<VideoClipDefinition>();

        [SerializeField]
        private float _delayBeforePlayOnStart = 0.0f;

        /// <summary>
        /// Cast to uint and handed to the plugin's Loop call right after each clip opens.
        /// </summary>
        [SerializeField]
        private int _loopCount = 1;
        
        [SerializeField]
        private BinkPluginBinding.SoundTrackTypes _soundOutput = BinkPluginBinding.SoundTrackTypes.SndSimple;

        /// <summary>
        /// Used every Update to clear the shared texture before the movie is scheduled into it.
        /// </summary>
        [SerializeField]
        private Color _initialClearColor = Color.white;
        
        /// <summary>
        /// Once set, PlayCurrentVideo skips every remaining clip not flagged RestrictToSpecialSku;
        /// Start resets it.
        /// </summary>
        private bool _cancelVideo = false;
        /// <summary>
        /// Zero means no movie is open; IsPlaying, Update, PauseBink and StopBink all test this.
        /// </summary>
        private System.IntPtr _binkHandle = IntPtr.Zero;
        BinkPluginBinding.Info _binkInfo = new BinkPluginBinding.Info();
        Vector2 _scale = new Vector2(0, 0);
        Vector2 _offset = new Vector2(0, 0);

        public const float getMovieTextureFailedTimeoutInSeconds = 5f;

        private uint _audioHandle = 0;
        private int _currentVideoIndex = 0;
        /// <summary>
        /// Copied from the plugin info at open and used by Update to size the draw rectangle.
        /// </summary>
        private float _binkClipWidth;
        private float _binkClipHeight;

        /// <summary>
        /// These statics are shared by every instance, so one instance freeing the texture affects
        /// all of them.
        /// </summary>
        private static RenderTexture _movieTexture = null;
        private static IntPtr _movieTextureNativeTexPtr = IntPtr.Zero;
        private static Coroutine _activeCoroutine = null;        
        private static bool pluginRegistered = false;
        private static bool _performCleanupEOF = false;

        /// <summary>
        /// Counts outside users of the render path; while above zero the end-of-frame pass keeps
        /// running.
        /// </summary>
        public static int _renderToTextureUsers = 0;
        
        private enum DrawStyles
        {
            OverlayFillScreenWithAspectRatio = 0,
            OverlayFillScreen = 1,
            OverlayOriginalMovieSize = 2
        }

        private int numFrameHitchesOnLaunch = 5;
        /// <summary>
        /// Negative means no failure is pending; otherwise it holds the realtime of the first
        /// consecutive failure.
        /// </summary>
        private float _firstTimeGetMovieTextureFailed = -1f;

        public static IntPtr GetMovieTextureNativeTexPtr()
        {
            return _movieTextureNativeTexPtr;
        }

        /// <summary>
        /// Event ids passed to GL.IssuePluginEvent; this class sends only ProcessAndDrawNoWait and
        /// ProcessCloses.
        /// </summary>
        public enum UnityPluginCommands
        {
            ProcessOnly = 0x18888880,
            ProcessOnlyNoWait = 0x18888881,
            ProcessCloses = 0x18888882,
            ProcessAndDraw = 0x18888883,
            ProcessAndDrawNoWait = 0x18888884,
            DrawOnly = 0x18888885,
            DrawToTexturesOnly = 0x18888886,
            DrawOverlaysOnly = 0x18888887,
        }

        /// <summary>
        /// Lazily builds the shared texture at the display's rendering size and caches its native
        /// pointer. Returns null if Create fails.
        /// </summary>
        public static RenderTexture GetMovieTexture(Color? _clearColor = null)
        {
            // Always attempt to create the movieTexture if necessary            
            if (_movieTexture == null)
            {
                _movieTexture = new RenderTexture(UnityEngine.Display.main.renderingWidth, UnityEngine.Display.main.renderingHeight, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            }

            // Create the RenderTexture if it hasn't been created
            if (!_movieTexture.IsCreated())
            {
                bool success = _movieTexture.Create();
                // A newly created texture has a new native resource, so the cached pointer is
                // dropped and fetched again below.
                _movieTextureNativeTexPtr = IntPtr.Zero;
                if (!success)
                {
                    DebugPlayful.LogError("_movieTexture.Create failed");
                    return null;
                }
            }

            if (_movieTextureNativeTexPtr == IntPtr.Zero)
            {
                _movieTextureNativeTexPtr = _movieTexture.GetNativeTexturePtr();
            }
            // Clear the RT to the provided color, if one is provided
            if (_clearColor != null)
            {
                // The previous active target is restored so the clear does not redirect later
                // rendering.
                var currentRt = RenderTexture.active;
                RenderTexture.active = _movieTexture;
                GL.Clear(true, true, (Color)_clearColor);
                RenderTexture.active = currentRt;
            }
            return _movieTexture;
        }

        /// <summary>
        /// Starts the endless EndOfFrame loop only once; repeated calls while it is stored do
        /// nothing.
        /// </summary>
        public static void PrepareForNewBink()
        {
            if (_activeCoroutine == null)
            {
                _activeCoroutine = StaticCoroutine.Do(EndOfFrame());
            }
        }

        [Serializable]
        public class SubtitleEntry
        {
            public int StartFrame;
            public int EndFrame;
            public string StringToDisplay;
        }

        [Serializable]
        public class VideoClipDefinition
        {
            public string VideoToShow;
            public bool RestrictToSpecialSku;
            public bool MuteAudio;
            public string WiseAudioTrack;
            public List<SubtitleEntry> Subtitles;

            /// <summary>
            /// Bool to find whether this videoclip has subtitles or not
            /// </summary>
            public bool HasSubtitles
            {
                get { return Subtitles != null && Subtitles.Count > 0; }
            }
        }

        /// <summary>
        /// Screen size, not the texture's Display rendering size, is what Update measures the clip
        /// against.
        /// </summary>
        public static Vector2 get_viewport_size()
        {
            return new Vector2(Screen.width, Screen.height);
        }

        void Start()
        {
            _currentVideoIndex = 0;
            _cancelVideo = false;
            StartCoroutine(PlayCurrentVideoAfterHitching());
        }

        #region Bink Playback

        /// <summary>
        /// Lets the first few frames pass, then waits out whatever is left of the start delay. For
        /// example, with a 2 s delay and 0.3 s spent on the 5 frames, it waits 1.7 s. If the frames
        /// already took longer than the delay, it does not wait.
        /// </summary>
        IEnumerator PlayCurrentVideoAfterHitching()
        {
            float initialTime = Time.time;
            for (int i = 0; i < numFrameHitchesOnLaunch; ++i)
            {
                yield return null;
            }

            float elapsedTime = Time.time - initialTime;
            if (elapsedTime < _delayBeforePlayOnStart)
            {
                yield return new WaitForSeconds(_delayBeforePlayOnStart - elapsedTime);
            }

            PlayCurrentVideo();
        }

        bool IsPlaying()
        {
            return _binkHandle != IntPtr.Zero;
        }

        void Update()
        {
            if (!IsPlaying())
                return;

            // The info is refreshed every frame so that a movie the plugin has closed, such as
            // after its loops end, advances the sequence.
            BinkPluginBinding.GetInfo(_binkHandle, ref _binkInfo);
            if (_binkInfo.PlaybackState == (uint)BinkPluginBinding.PlayStates.Closed)
            {
                StopBink();
                PlayNextFile();
                return;
            }

            float left = 0.0f;
            float top = 0.0f;
            float right = 1.0f;
            float bottom = 1.0f;

            Vector2 viewportSize = get_viewport_size();

            // The clip keeps its aspect ratio and is scaled until one axis fills the screen, then
            // centered. For a 1920x1080 clip on a 1280x1024 viewport, right=1.5 and bottom≈1.0547.
            // Bottom becomes 0.703 and right 1, so left=0, top≈0.148 and bottom≈0.852.
            // OverlayFillScreen keeps the full 0..1 rectangle.
            if (drawStyle == DrawStyles.OverlayFillScreenWithAspectRatio)
            {
                right = (_binkClipWidth / viewportSize.x);
                bottom = (_binkClipHeight / viewportSize.y);

                if (right > bottom)
                {
                    bottom /= right;
                    right = 1f;
                }
                else
                {
                    right /= bottom;
                    bottom = 1f;
                }

                left = (1f - right) / 2f;
                top = (1f - bottom) / 2f;
                right += left;
                bottom += top;
            }
            else if (drawStyle == DrawStyles.OverlayOriginalMovieSize)
            {
                // The clip is centered at its native pixel size. For a 640x360 clip on 1280x720,
                // this gives left=top=0.25 and right=bottom=0.75.
                left = (viewportSize.x - _binkClipWidth) / (2f * viewportSize.x);
                top = (viewportSize.y - _binkClipHeight) / (2f * viewportSize.y);
                right = (_binkClipWidth / viewportSize.x) + left;
                bottom = (_binkClipHeight / viewportSize.y) + top;
            }

            // Passing the clear color wipes the shared texture every frame before this frame's
            // movie is scheduled into it.
            RenderTexture movieTexture = GetMovieTexture(_initialClearColor);
            IntPtr movieTexturePtr = GetMovieTextureNativeTexPtr();
            if (movieTexture == null || movieTexturePtr == IntPtr.Zero)
            {
                HandleNullMovieTextureOnUpdate();
                return;
            }

            // A successful frame resets the failure timer, so only consecutive failures count
            // toward the timeout.
            _firstTimeGetMovieTextureFailed = -1f;

            BinkPluginBinding.ScheduleToTexture(_binkHandle, left, top, right, bottom,
                _layerDepth, movieTexturePtr, (uint)movieTexture.width, (uint)movieTexture.height);
        }

        /// <summary>
        /// Guarded so that repeated failures cannot cancel twice. Setting the flag before
        /// PlayNextFile makes the sequence skip clips that are not restricted-SKU.
        /// </summary>
        private void CancelVideo()
        {
            if (_cancelVideo)
            {
                return;
            }
            
            _cancelVideo = true;
            StopBink();
            PlayNextFile();
        }

        /// <summary>
        /// The first failure only records the time. Once failures have continued for
        /// getMovieTextureFailedTimeoutInSeconds, the timer is reset and the sequence is cancelled.
        /// </summary>
        void HandleNullMovieTextureOnUpdate()
        {
            if (_firstTimeGetMovieTextureFailed < 0f)
            {
                _firstTimeGetMovieTextureFailed = Time.realtimeSinceStartup;
            }
            else
            {
                float timeSinceFirstFailed = Time.realtimeSinceStartup - _firstTimeGetMovieTextureFailed;
                if (timeSinceFirstFailed >= getMovieTextureFailedTimeoutInSeconds)
                {
                    _firstTimeGetMovieTextureFailed = -1f;
                    CancelVideo();
                }            
            }
        }

        void OnDisable()
        {
            StopBink();
        }
        #endregion

        /// <summary>
        /// Sends the plugin the close-processing event on the render thread, independent of any
        /// instance.
        /// </summary>
        public static void HandleApplicationQuit()
        {
            GL.IssuePluginEvent(BinkPluginBinding.GetUnityEventFunc(), (int)UnityPluginCommands.ProcessCloses);
        }

        /// <summary>
        /// Scans forward from the current index. A clip flagged RestrictToSpecialSku is skipped
        /// unless the SKU is restricted, and after a cancel only flagged clips remain eligible. The
        /// first eligible clip is played; if none remains, the sequence is finished.
        /// </summary>
        public void PlayCurrentVideo()
        {
            string video = null;
            while (_currentVideoIndex < _videosToShowWithSubtitles.Count)
            {
                if (_videosToShowWithSubtitles[_currentVideoIndex].RestrictToSpecialSku
                    && !GameConfiguration.Instance.IsRestrictedSKU)
                {
                    ++_currentVideoIndex;
                    continue;
                }

                if (_cancelVideo && !_videosToShowWithSubtitles[_currentVideoIndex].RestrictToSpecialSku)
                {
                    ++_currentVideoIndex;
                    continue;
                }
                
                video = _videosToShowWithSubtitles[_currentVideoIndex].VideoToShow;
                PlayBink(_videosToShowWithSubtitles[_currentVideoIndex]);
                return;
            }

            OnVideosFinished();
        }

        /// <summary>
        /// Advancing before the scan keeps the clip that just ended from being chosen again.
        /// </summary>
        public void PlayNextFile()
        {
            _currentVideoIndex++;
            PlayCurrentVideo();
        }

        private void OnVideosFinished()
        {
            if (_loadNextLevelAfterSequence)
            {
                LoadNextLevelRoutine();
            }
        }

        /// <summary>
        /// If GameConfiguration.Instance is null, it only logs and then falls through to the next
        /// build index.
        /// </summary>
        void LoadNextLevelRoutine()
        {
            if (GameConfiguration.Instance == null)
            {
                DebugPlayful.LogError("GameConfiguration.Instance is null, won't be able to call LoadAssetsAsyncRoutine");
            }

            string loadingLevelName = string.Empty;
            if (GameConfiguration.Instance != null
                && GameConfiguration.Instance.IsDemo)
            {
                loadingLevelName = GameConfiguration.Instance.DemoSceneName;
            }
            else
            {
                // Loads the scene at the next build index after the currently loaded one.
                loadingLevelName = GameScenesInterface.GetScenePathByBuildIndex(GameScenesInterface.LoadedLevelIndex + 1);
            }

            GameHook.Instance.LoadScene(loadingLevelName, GameHook.LoadType.Start);
        }

        #region Bink Commands
        /// <summary>
        /// The static flag keeps RegisterPlugin from being called more than once per process.
        /// </summary>
        public static void TryRegisterPlugin()
        {
            if (pluginRegistered == true)
                return;

            BinkPluginBinding.RegisterPlugin();
            pluginRegistered = true;
        }
        
        public void PlayBink(VideoClipDefinition videoClipDef)
        {
            _audioHandle = 0;
            // An empty VideoToShow opens nothing, so the handle stays zero and the sequence moves
            // on to the next clip below.
            if (videoClipDef.VideoToShow.Length != 0)
            {
                string fileName;
                ulong fileOffset = 0;
                if (Application.platform == RuntimePlatform.Android)
                {
                    // On Android the assets are read from the application's data file, so an offset
                    // from the start of that file must be provided for Bink to map to our particular asset.
                    fileName = Application.dataPath;
                    // Looks up where this clip starts inside the application's data file, using
                    // the clip name.
                    fileOffset = BinkPluginBinding.GetFileOffset(fileName, videoClipDef.VideoToShow);
                }
                else
                {
                    fileName = System.IO.Path.Combine(Application.streamingAssetsPath, videoClipDef.VideoToShow);
                }

                BinkPluginBinding.SoundTrackTypes soundBeingOutput = _soundOutput;

                // Muting opens the clip with no sound track instead of the configured output.
                if (videoClipDef.MuteAudio)
                {
                        soundBeingOutput = BinkPluginBinding.SoundTrackTypes.SndNone;
                }
                
                _binkHandle = BinkPluginBinding.Open(fileName, soundBeingOutput, _soundTrackOffset, ioBuffering, fileOffset);

                // If opening fails, the error is logged and the sequence moves on to the next clip.
                if (_binkHandle == IntPtr.Zero)
                {
                    string strErrorMessage = BinkPluginBinding.GetError();
                    UnityEngine.Debug.LogErrorFormat("Bink Movie Open Error: {0}", strErrorMessage);
                }
                else
                {
                    // SDR output, exposure 1.0, peak brightness 1000 and full alpha are applied to
                    // each clip before its info is read.
                    BinkPluginBinding.SetHdrSettings(_binkHandle, 0 /*sdr*/, 1.0f /*exposure*/, 1000 /*max pq nits/peak brightness*/);
                    BinkPluginBinding.SetAlphaSettings(_binkHandle, 1.0f);
                    BinkPluginBinding.GetInfo(_binkHandle, ref _binkInfo);
                    _binkClipWidth = _binkInfo.Width;
                    _binkClipHeight = _binkInfo.Height;
                    BinkPluginBinding.Loop(_binkHandle, (uint)_loopCount);

                    if (!string.IsNullOrEmpty(videoClipDef.WiseAudioTrack))
                    {
                        // The handle is kept so StopBink can stop this audio event when the clip
                        // ends.
                        _audioHandle = PlayfulAudio.PostEvent(videoClipDef.WiseAudioTrack, null);
                    }
                }
            }

            PrepareForNewBink();

            // Update only advances while a movie is open, so with none open the sequence moves on here.
            if (_binkHandle == IntPtr.Zero)
            {
                PlayNextFile();
            }
        }

        /// <summary>
        /// The plugin takes -1 to pause and 0 to resume; with no open movie nothing happens.
        /// </summary>
        public void PauseBink(bool pause)
        {
            if (_binkHandle != IntPtr.Zero)
            {
                BinkPluginBinding.Pause(_binkHandle, pause ? -1 : 0);
            }
        }

        /// <summary>
        /// Safe to call when nothing is open. The handle and audio handle are zeroed and the shared
        /// texture is freed. Setting the cleanup flag lets the end-of-frame pass run once more even
        /// though no texture remains.
        /// </summary>
        void StopBink()
        {
            if (_binkHandle != IntPtr.Zero)
            {
                BinkPluginBinding.Close(_binkHandle);
            }

            _binkHandle = IntPtr.Zero;
            FreeRenderTexture();

            if (_audioHandle != 0)
            {
                PlayfulAudio.Stop(_audioHandle, 0f);
            }
                        
            _audioHandle = 0;
            _performCleanupEOF = true;
        }

        public static void FreeRenderTexture()
        {
            if (_movieTexture != null)
            {
                _movieTexture.Release();
                _movieTexture = null;
            }
        }

        public static void IncrementNumberOfRenderToTextureUsers()
        {
            _renderToTextureUsers++;
        }

        /// <summary>
        /// Refuses to go below zero. Reaching zero flags one final end-of-frame pass.
        /// </summary>
        public static void DecrementNumberOfRenderToTextureUsers()
        {
            if (_renderToTextureUsers == 0)
            {
                DebugPlayful.LogError("Odd number of calls to DecrementNumberOfRenderToTextureUsers detected");
                return;
            }

            _renderToTextureUsers--;

            if (_renderToTextureUsers == 0)
            {
                _performCleanupEOF = true;
            }
        }

        /// <summary>
        /// The end-of-frame work runs while a cleanup is pending, external users exist or the
        /// shared texture is live. Otherwise each frame is skipped.
        /// </summary>
        static bool ShouldRunEndOfFrame
        {
            get
            {
                return _performCleanupEOF || _renderToTextureUsers > 0
                    || (_movieTexture != null && _movieTexture.IsCreated());
            }
        }

        /// <summary>
        /// Runs after every frame for the life of the process. It has the plugin draw all scheduled
        /// work, then copies the shared texture to the active target unless a blit override is
        /// registered. Clearing the cleanup flag at the end limits each request to a single pass.
        /// </summary>
        static IEnumerator EndOfFrame()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();

                if (!ShouldRunEndOfFrame)
                    continue;

                // Every instance schedules in its Update before this point, so the batch is
                // complete when the plugin is told.
                BinkPluginBinding.AllScheduled();

                // The overlay target is refreshed every pass from the main display's color buffer
                // and its current rendering size.
                BinkPluginBinding.SetOverlayRenderBuffer(UnityEngine.Display.main.colorBuffer.GetNativeRenderBufferPtr(), UnityEngine.Display.main.renderingWidth, UnityEngine.Display.main.renderingHeight);

                var rt = RenderTexture.active;
                // Ensure we are NOT rendering to a RenderTexture, otherwise the call to IssuePluginEvent can begin drawing Binks to, say, UGUI Image content textures
                RenderTexture.active = null;
                try
                {
                    GL.IssuePluginEvent(BinkPluginBinding.GetUnityEventFunc(), (int)UnityPluginCommands.ProcessAndDrawNoWait);
                }
                catch (Exception e)
                {
                    DebugPlayful.LogErrorFormat("BinkUnity::EndOfFrame - Exception when drawing Bink!\nEx: {0}", e);
                }                
                // The target saved above is restored, so the blit below draws into whatever was
                // active before the plugin event.
                RenderTexture.active = rt;

                if (_blitOverride == null)
                {
                    DoBlit(RenderTexture.active);
                }
                _performCleanupEOF = false;
            }
        }

        /// <summary>
        /// A null destination is passed straight to Graphics.Blit; nothing is drawn when the shared
        /// texture is absent.
        /// </summary>
        public static void DoBlit(RenderTexture destination)
        {
            if (_movieTexture != null)
            {
                Graphics.Blit(_movieTexture, destination);
            }
        }

        /// <summary>
        /// While set, EndOfFrame skips its own blit and leaves copying the texture to this object.
        /// </summary>
        private static BinkBlitBeforeTransparent _blitOverride = null;
        public static void SetBlitOverride(BinkBlitBeforeTransparent blitter)
        {
            _blitOverride = blitter;
        }

        /// <summary>
        /// Pauses or resumes movies on each instance of the three player types that
        /// FindObjectsOfType returns. Only active loaded objects are affected.
        /// </summary>
        public static void PauseAllBinks(bool pause)
        {
            var instances = FindObjectsOfType<BinkUnityCinematic>();
            for (var i = 0; i < instances.Length; i++)
            {
                instances[i].PauseBink(pause);
            }

            var binkUnityInstances = FindObjectsOfType<BinkUnity>();
            for (var i = 0; i < binkUnityInstances.Length ; i++)
            {
                binkUnityInstances[i].PauseBink(pause);
            }

            var binkTriggerableInstances = FindObjectsOfType<BinkTriggerable>();
            for (var i = 0; i < binkTriggerableInstances.Length; i++)
            {
                binkTriggerableInstances[i].PauseBinks(pause);
            }
        }

        #endregion
    }
}
