/*
 * Plays Bink clips into a render texture that it creates and assigns to a material, switching
 * between a main clip and interruption clips picked by name. Each frame, Update refreshes clip
 * info and picks the clip for the current play state. It then schedules that clip's frame to the
 * texture and, once an interruption finishes, rewinds it and returns to the main clip.
 * SetPlayState keeps BinkUnity's render-to-texture user count in step with entering and leaving
 * the None state. Interruption clips are tracked in a most-recently-used list, and entries past
 * its limit are closed, though they reopen on demand.
 */
using System.Collections.Generic;
using System.IO;
using Playful.Unity.Debug;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Playful.Unity.Bink
{
    using BinkPlugin;

    public class BinkTriggerable : MonoBehaviour
    {
        /// <summary>
        /// Created in OnEnable and destroyed in OnDisable; while it is null, Update returns early
        /// and ClearRenderTexture does nothing.
        /// </summary>
        private RenderTexture _renderTexture;

        /// <summary>
        /// None means no clip is drawn; the other two states decide which clip OnPrePlayUpdate
        /// hands to Update.
        /// </summary>
        private enum PlayState
        {
            None,
            PlayingMainVideo,
            PlayingInterruptionVideo
        }

        private PlayState _playState;

#pragma warning disable 649
        /// <summary>
        /// OnEnable sets this material's main texture, and also _EmissiveTex unless _ignoreEmissive
        /// is set, to the render texture.
        /// </summary>
        [SerializeField] private Material _screenMaterial;

        [SerializeField] private bool _setRenderTextureToWrap;

        [SerializeField] private bool _ignoreEmissive;

        [SerializeField] 
        private List<VideoClipDefinition> _videos = new List<VideoClipDefinition>();

        /// <summary>
        /// OpenBinks reads this index only when _mainVideo is null; Awake first turns any
        /// out-of-range value into -1.
        /// </summary>
        [SerializeField]
        private int _mainVideoIndex = -1;

        /// <summary>
        /// Holds a clip path relative to StreamingAssets, its native Bink handle, the info last
        /// read for it and a soft-pause flag.
        /// </summary>
        [System.Serializable]
        public class VideoClipDefinition
        {
            public string VideoToShow;

            private System.IntPtr _binkHandle;
            /// <summary>
            /// Set by Pause and cleared by Resume, so IsPlaying, IsPaused and IsFinished do not
            /// rest only on the native playback state.
            /// </summary>
            private bool _softPaused;

            private Bink.Info _binkInfo;

            public bool IsOpen => _binkHandle != System.IntPtr.Zero;
            public bool IsPlaying => IsOpen && _binkInfo.PlaybackState == 0u && !_softPaused;
            public bool IsPaused => IsOpen && _softPaused;
            /// <summary>
            /// A closed clip counts as finished and a soft-paused one never does; otherwise the
            /// answer comes from the cached info, which is only as fresh as the last UpdateInfo
            /// call.
            /// </summary>
            public bool IsFinished
            {
                get
                {
                    if (!IsOpen)
                        return true;

                    if (_softPaused)
                        return false;

                    return _binkInfo.PlaybackState == 3u && _binkInfo.LoopsRemaining != 0u;
                }
            }

            /// <summary>
            /// Returns early when the clip is closed or already soft-paused, so repeated calls make
            /// no further native pause calls.
            /// </summary>
            public void Pause()
            {
                if (!IsOpen || _softPaused)
                    return;

                Bink.Pause(_binkHandle, -1);
                UpdateInfo();
                _softPaused = true;
            }

            public void Resume(BinkTriggerable owner)
            {
                // A clip that the LRU closed, or that never opened, is reopened here. The main video
                // is set to loop forever and any other clip to a single play. A freshly opened clip
                // is not soft-paused, so the unpause step below is skipped.
                if (!IsOpen)
                {
                    Open(owner);
                    if (owner._mainVideo == this)
                        SetInfiniteLoop();
                    else
                        SetLoopCount(1);
                }

                if (!IsOpen || !_softPaused)
                    return;

                Bink.Pause(_binkHandle, 0);
                UpdateInfo();
                _softPaused = false;
            }

            /// <summary>
            /// Returns false and changes nothing for an empty path or an already open clip. On a
            /// failed open the handle stays zero, so IsOpen stays false and the Bink error text is
            /// logged.
            /// </summary>
            public bool Open(BinkTriggerable owner)
            {
                if (string.IsNullOrEmpty(VideoToShow)) return false;
                if (IsOpen) return false;

                // The path is rewritten in place, so "Clips\Intro.bk2" is stored from then on as
                // "Clips/Intro.bk2".
                VideoToShow = VideoToShow.Replace('\\', '/');

                string filnam = Path.Combine(Application.streamingAssetsPath, VideoToShow);
                if (!File.Exists(filnam))
                {
                    DebugPlayful.LogError(filnam + " does not exist", owner);
                    return false;
                }

                // No sound tracks are requested, and the buffering mode comes from the owner.
                Bink.SoundTrackTypes trackFlags = Bink.SoundTrackTypes.SndNone;

                int openFlags = 0;
                ulong bufferSize = 0;

                _binkHandle = Bink.Open(filnam, trackFlags, openFlags, owner._ioBuffering, bufferSize);

                if (_binkHandle == System.IntPtr.Zero)
                {
                    string error = Bink.GetError();
                    DebugPlayful.LogError($"{filnam} failed to open: {error}", owner);
                    return false;
                }

                UpdateInfo();

                return true;
            }


            /// <summary>
            /// Resetting the cached info means no stale state is read after closing; IsFinished
            /// then reports true.
            /// </summary>
            public void StopAndClose()
            {
                if (!IsOpen)
                    return;

                if (_binkHandle != System.IntPtr.Zero)
                    Bink.Close(_binkHandle);
                _binkHandle = System.IntPtr.Zero;
                _binkInfo = new Bink.Info();
            }

            /// <summary>
            /// Jumps an open clip back to frame 0 and refreshes its info; a closed clip is left
            /// alone.
            /// </summary>
            public void Restart()
            {
                if (!IsOpen)
                    return;

                uint frame = 0;
                const int noSeek = 1;

                Bink.Goto(_binkHandle, frame, noSeek);
                UpdateInfo();
            }

            /// <summary>
            /// Rewinds and soft-pauses the clip. The optional reset lets a clip set to loop forever
            /// by PlayInterruptVideoUntilNextSignal play just once next time.
            /// </summary>
            public void RestartAndPause(bool resetLoopingStateToOnce = false)
            {
                Restart();
                Pause();

                if (resetLoopingStateToOnce)
                    SetLoopCount(1);
            }

            /// <summary>
            /// The state properties read this cached info; UpdateBinkInfos calls this on every
            /// listed clip each frame before a clip is scheduled.
            /// </summary>
            public void UpdateInfo()
            {
                Bink.GetInfo(_binkHandle, ref _binkInfo);
            }

            /// <summary>
            /// Queues the current frame of an open, unpaused clip into the given area of the
            /// owner's texture, using its cached native pointer and its size. Returns false when
            /// the clip is closed or paused, or when the native call returns 0, and Update then
            /// skips its post-play step.
            /// </summary>
            public bool ScheduleToTexture(BinkTriggerable owner, Vector2 upperLeft, Vector2 lowerRight)
            {
                if (!IsOpen)
                    return false;

                if (IsPaused)
                    return false;

                int planeBitMapping = 0;

                System.IntPtr texNativePtr = owner._renderTextureCachedNativeTexPtr;

                int success = Bink.ScheduleToTexture(_binkHandle,
                    upperLeft.x,
                    upperLeft.y,
                    lowerRight.x,
                    lowerRight.y,
                    planeBitMapping, texNativePtr,
                    (uint) owner._renderTexture.width, (uint) owner._renderTexture.height);

                return success != 0;
            }

            public void SetLoopCount(uint numLoops)
            {
                if (!IsOpen)
                    return;

                // A count of 0 is routed to SetInfiniteLoop, so SetLoopCount(0) and
                // SetInfiniteLoop act alike.
                if (numLoops == 0u)
                {
                    SetInfiniteLoop();
                    return;
                }

                Bink.Loop(_binkHandle, numLoops);
                UpdateInfo();
            }

            public void SetInfiniteLoop()
            {
                if (!IsOpen)
                    return;

                Bink.Loop(_binkHandle, 0);
                UpdateInfo();
            }
        }

        [SerializeField]
        private VideoClipDefinition _mainVideo;

        private VideoClipDefinition _interruptionVideo;

        /// <summary>
        /// Indices into _videos with the most recently requested first; SwitchToInterruptionVideo
        /// reorders and trims this list.
        /// </summary>
        private List<int> _interruptIndicesLRU = new List<int>();
        /// <summary>
        /// With a limit of 2, requesting clips 3, 5 and 7 in turn gives [7, 5, 3], and clip 3 is
        /// then closed and dropped, leaving [7, 5].
        /// </summary>
        private static int cMaxNumOpenInterruptVideos = 2;

        /// <summary>
        /// Set when OnEnable creates the texture and zeroed in OnDisable; Update does nothing while
        /// it is zero.
        /// </summary>
        System.IntPtr _renderTextureCachedNativeTexPtr = System.IntPtr.Zero;

#pragma warning disable 414
        [SerializeField] private Color _clearRenderTextureColor = Color.white;
#pragma warning restore 414


        private Bink.BufferingTypes _ioBuffering = Bink.BufferingTypes.StreamUntilResident;


        private void Awake()
        {
            // With three clips, an index of 5 becomes -1, so OpenBinks never indexes past the
            // list.
            if (_mainVideoIndex < 0 || _mainVideoIndex >= _videos.Count)
                _mainVideoIndex = -1;
        }

        private void OnEnable()
        {
            // A fixed 1280x720 ARGB32 sRGB texture with no depth buffer; the native pointer is
            // cached only right after Create is called here.
            _renderTexture = new RenderTexture(1280, 720, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);

            if (_renderTexture != null && !_renderTexture.IsCreated())
            {
                _renderTexture.Create();

                _renderTextureCachedNativeTexPtr = _renderTexture.GetNativeTexturePtr();
            }

            _screenMaterial.mainTexture = _renderTexture;

            if (!_ignoreEmissive)
                _screenMaterial.SetTexture("_EmissiveTex", _renderTexture);

            // The main clip is opened paused and looping before the state switch, so the move to
            // PlayingMainVideo unpauses it and counts this object as a render-to-texture user.
            OpenBinks();


            SetPlayState(PlayState.PlayingMainVideo);

            if (_setRenderTextureToWrap)
                _renderTexture.wrapMode = TextureWrapMode.Repeat;
        }

        private void OnDisable()
        {
            if (_renderTexture != null)
            {
                // Zeroing the cached pointer stops Update from scheduling. The clips stay open
                // until OnDestroy calls StopBinks, and moving to None then pauses the main clip
                // and rewinds any interruption.
                _renderTexture.Release();
                Destroy(_renderTexture);
                _renderTexture = null;

                _renderTextureCachedNativeTexPtr = System.IntPtr.Zero;
            }

            SetPlayState(PlayState.None);
        }

        private void OnDestroy()
        {
            StopBinks();
        }


        private void Update()
        {
            // Skips the frame when there is no texture or pointer, or when there is neither a
            // listed clip nor a main clip.
            if (_renderTexture == null
             || _renderTextureCachedNativeTexPtr == System.IntPtr.Zero
             || (_videos.Count == 0 && _mainVideo == null))
                return;

            UpdateBinkInfos();
            
            VideoClipDefinition video = OnPrePlayUpdate();
            if (video == null)
                return;

            if (!OnPlayUpdate(video))
                return;

            OnPostPlayUpdate(video);
        }


        private void OpenBinks()
        {
            if (_mainVideo == null && _mainVideoIndex >= 0)
                _mainVideo = _videos[_mainVideoIndex];

            if (_mainVideo != null)
            {
                if (_mainVideo.Open(this))
                {
                    _mainVideo.Pause();
                    _mainVideo.SetInfiniteLoop();
                }
            }

            // Called after the main clip is opened and set up, so it runs even when there is no
            // main clip.
            BinkUnity.PrepareForNewBink();
        }

        /// <summary>
        /// Closes every listed clip and the main clip and empties the LRU list; a later Resume
        /// reopens whichever clip it is called on.
        /// </summary>
        public void StopBinks()
        {
            for (int i = 0; i < _videos.Count; ++i)
            {
                var load = _videos[i];
                load.StopAndClose();
            }

            _mainVideo?.StopAndClose();

            _interruptIndicesLRU.Clear();
        }

        /// <summary>
        /// Only the clip for the current state is paused or resumed, and nothing happens in None.
        /// Resume reopens a clip that was closed.
        /// </summary>
        public void PauseBinks(bool pause)
        {
            if (_playState == PlayState.PlayingMainVideo)
            {
                if (_mainVideo != null)
                {
                    if (pause)
                        _mainVideo.Pause();
                    else
                        _mainVideo.Resume(this);
                }
            }
            else if (_playState == PlayState.PlayingInterruptionVideo)
            {
                if (_interruptionVideo != null)
                {
                    if (pause)
                        _interruptionVideo.Pause();
                    else
                        _interruptionVideo.Resume(this);
                }
            }
        }


        private void UpdateBinkInfos()
        {
            for (int i = 0; i < _videos.Count; ++i)
            {
                var load = _videos[i];
                load.UpdateInfo();
            }
        }

        private void SetPlayState(PlayState newState)
        {
            var oldState = _playState;
            // Returning on an unchanged state means the user count moves only on real transitions.
            if (oldState == newState)
                return;

            // Setup new state
            _playState = newState;

            switch (newState)
            {
                case PlayState.None:
                    PauseMainVideo(clearRenderTexture: true);

                    if (_interruptionVideo != null)
                    {
                        _interruptionVideo.RestartAndPause(resetLoopingStateToOnce: true);
                        _interruptionVideo = null;
                    }

                    // Counted down only when leaving a playing state, matching the increment below
                    // for leaving None, so each enable and disable pair adds and removes exactly
                    // one user.
                    if (oldState != PlayState.None)
                        BinkUnity.DecrementNumberOfRenderToTextureUsers();
                    break;

                case PlayState.PlayingMainVideo:
                    ResumeMainVideo();
                    break;

                case PlayState.PlayingInterruptionVideo:
                    // The main clip is paused but not cleared, so the interruption draws over its
                    // last frame.
                    PauseMainVideo(clearRenderTexture: false);
                    break;
            }

            if (oldState == PlayState.None)
                BinkUnity.IncrementNumberOfRenderToTextureUsers();
        }


        private void ResumeMainVideo()
        {
            if (_mainVideo == null)
                ClearRenderTexture();
            else
                _mainVideo.Resume(this);
        }

        private void PauseMainVideo(bool clearRenderTexture = false)
        {
            if (_mainVideo != null)
            {
                _mainVideo.Pause();
            }

            if (clearRenderTexture)
            {
                ClearRenderTexture();
            }
        }


        /// <summary>
        /// Fills the texture with _clearRenderTextureColor and then restores the active render
        /// target, so other rendering is not redirected.
        /// </summary>
        private void ClearRenderTexture()
        {
            if (_renderTexture == null)
                return;

            // Clear render target to remove any visuals
            RenderTexture previousRenderTexture = RenderTexture.active;

            RenderTexture.active = _renderTexture;
            GL.Clear(clearDepth: true, clearColor: true, backgroundColor: _clearRenderTextureColor);

            RenderTexture.active = previousRenderTexture;
        }


        private void ResetInterruptionVideoThenContinueMainVideo(VideoClipDefinition video)
        {
            // Returns at once in the main state. Otherwise the given clip is rewound to single
            // play and the main clip resumes.
            if (_playState == PlayState.PlayingMainVideo)
                return;

            if (video != null)
                video.RestartAndPause(resetLoopingStateToOnce: true);

            _interruptionVideo = null;
            SetPlayState(PlayState.PlayingMainVideo);
        }


        private VideoClipDefinition OnPrePlayUpdate()
        {
            VideoClipDefinition video = null;

            switch (_playState)
            {
                case PlayState.PlayingMainVideo:
                    video = _mainVideo;
                    break;
                case PlayState.PlayingInterruptionVideo:
                    video = _interruptionVideo;
                    break;
            }

            return video;
        }

        private bool OnPlayUpdate(VideoClipDefinition video)
        {
            Vector2 upperLeft = new Vector2(0, 0);
            Vector2 lowerRight = new Vector2(1.0f, 1.0f);
            // The corners (0,0) and (1,1) make the clip fill the whole texture.
            return video.ScheduleToTexture(this, upperLeft, lowerRight);
        }

        private void OnPostPlayUpdate(VideoClipDefinition video)
        {
            switch (_playState)
            {
                case PlayState.PlayingInterruptionVideo:
                    // Only interruptions have a post-play step; once one is finished, control
                    // returns to the main clip.
                    if (video.IsFinished)
                        ResetInterruptionVideoThenContinueMainVideo(video);
                    break;
            }
        }

        public void ForceFocusToMainVideo()
        {
            // Has no effect when nothing is playing or the main clip is already showing.
            if (_playState == PlayState.None)
                return;

            if(_playState == PlayState.PlayingMainVideo)
                return;

            ResetInterruptionVideoThenContinueMainVideo(_interruptionVideo);
        }


        public void PlayInterruptVideo(string interruptVideoName)
        {
            SwitchToInterruptionVideo(interruptVideoName);
        }

        /// <summary>
        /// Replaces any current interruption, then sets the new clip to loop forever, so it keeps
        /// playing until ForceFocusToMainVideo or another switch ends it.
        /// </summary>
        public void PlayInterruptVideoUntilNextSignal(string interruptVideoName)
        {
            bool ableToPlay = SwitchToInterruptionVideo(interruptVideoName, usurpCurrent: true);
            if (!ableToPlay)
                return;

            if (_interruptionVideo == null)
            {
                DebugPlayful.LogError($"PlayInterruptVideoUntilNextSignal: didn't expect _interruptionVideo to be null when trying to play {interruptVideoName}", this);
                return;
            }

            _interruptionVideo.SetInfiniteLoop();
        }


        /// <summary>
        /// Without usurpCurrent, this fails while an interruption is set. Otherwise the first
        /// listed clip whose path contains the substring, ignoring case, is chosen, so "intro"
        /// matches "Videos/Intro.bk2".
        /// </summary>
        public bool SwitchToInterruptionVideo(string nameSubstring, bool usurpCurrent = false)
        {
            if (string.IsNullOrEmpty(nameSubstring))
                return false;

            // Have to currently be in main video
            if (_interruptionVideo != null
             && !usurpCurrent)
                return false;

            VideoClipDefinition newTarget = null;
            int newTargetIndex = -1;
            for (int i = 0; i < _videos.Count; ++i)
            {
                var load = _videos[i];
                if (load.VideoToShow.IndexOf(nameSubstring, System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    newTargetIndex = i;
                    newTarget = load;
                    break;
                }
            }

            if (newTarget == null)
            {
                DebugPlayful.LogError($"Failed to find interruption {nameSubstring}", this);
                return false;
            }

            if (newTarget == _mainVideo)
            {
                DebugPlayful.LogError($"Tried to play main video as an interruption {nameSubstring}: {newTarget.VideoToShow}", this);
                return false;
            }

            if (_interruptionVideo != null)
            {
                // The interruption being replaced is rewound, paused and reset to single play
                // before the new one takes over.
                _interruptionVideo.RestartAndPause(resetLoopingStateToOnce: true);
            }

            // Update latest usage
            _interruptIndicesLRU.Remove(newTargetIndex);
            // Moves the request to the front, so a list of [4, 2] becomes [2, 4] after clip 2 is
            // requested.
            _interruptIndicesLRU.Insert(0, newTargetIndex);
            // Walks from the end down to the limit, closing and removing the oldest entries.
            for (int i = _interruptIndicesLRU.Count - 1; i >= cMaxNumOpenInterruptVideos; --i)
            {
                int unloadIndex = _interruptIndicesLRU[i];

                // Don't remove the main video, and don't remove our current request
                if (unloadIndex == _mainVideoIndex || unloadIndex == newTargetIndex)
                    continue;

                var unload = _videos[unloadIndex];

                unload?.StopAndClose();
                _interruptIndicesLRU.Remove(unloadIndex);
            }

            _interruptionVideo = newTarget;
            // The state change pauses the main clip without clearing it. Resume then opens the
            // clip with a single play if it is closed, or unpauses it.
            SetPlayState(PlayState.PlayingInterruptionVideo);
            _interruptionVideo.Resume(this);

            return true;
        }
    }
}
