/*
 * Plays one video clip, optionally with a localized subtitle track and an audio event, and then
 * loads a level. DoVideoSequence is started by name from the hook the mode picks. It hooks the
 * VideoPlayer events, prepares the clip and waits for preparation or an error, then plays and
 * waits for the loop point or an error. After that it stops audio and video, clears the subtitle
 * and starts the level load. The event handlers only set flags that the coroutine polls each
 * frame, except OnFrameReady, which walks the subtitle list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace Playful.SuperLucky.Ui
{
    [RequireComponent(typeof(VideoPlayer))]
    public class PlayEndLevelVideo : MonoBehaviour
    {
        private enum ActivationMode
        {
            /// <summary>
            /// First value, so a newly added component defaults to starting on OnEnable.
            /// </summary>
            OnEnable,
            OnStart,
            OnAwake
        }

        [Serializable]
        private class VideoClipDefinition
        {
            public VideoClip       VideoToShow;
            public string          AudioFileToPlay;
            /// <summary>
            /// Read in order: only the entry at the current index is checked, so entries must be
            /// sorted by frame.
            /// </summary>
            public List<SubtitleEntry> Subtitles;
        }
        
    
        [SerializeField]
        private ActivationMode _mode;
        [SerializeField]
        private bool _disablePlayer = false;
        [SerializeField]
        private string _levelToLoad;
        [SerializeField]
        private VideoClipDefinition _videoClipDefinition;
        [SerializeField]
        private TextMeshPro    _subtitleText;
        [SerializeField]
        private Localize       _subtitleLocalizeComponent;
        
        [Serializable]
        private class SubtitleEntry
        {
            /// <summary>
            /// Frames are compared with the VideoPlayer's frame index; StringToDisplay is a
            /// localization term, applied through the Localize component.
            /// </summary>
            public int    StartFrame;
            public int    EndFrame;
            public string StringToDisplay;
        }
        
        private VideoPlayer    _videoPlayer;
        private bool           _videoPrepared = false;
        private bool           _videoError = false;
        private bool           _videoDone = false;
        private int            _currentSubtitleIndex = 0;
        private bool           _subtitleOn = false;
        private uint           _audioHandle = 0;

        private bool HasSubtitles()
        {
            if (_videoClipDefinition == null)
                return false;
            
            return _videoClipDefinition.Subtitles.Count > 0;
        }

        private SubtitleEntry GetCurrentSubtitle()
        {
            if (_videoClipDefinition == null)
                return null;
            
            if (_currentSubtitleIndex >= _videoClipDefinition.Subtitles.Count)
                return null;

            return _videoClipDefinition.Subtitles[_currentSubtitleIndex];
        }
        
        private IEnumerator DoVideoSequence()
        {
            _videoPlayer               = GetComponent<VideoPlayer>();
            _videoPlayer.playOnAwake   = true;
            _videoPlayer.errorReceived += OnVideoError;
            _videoPlayer.prepareCompleted += OnVideoPrepared;
            _videoPlayer.frameReady    += OnFrameReady;
            _videoPlayer.loopPointReached += OnLoopPointReached;

            // Frame events only drive subtitles, so they are switched off when there are none.
            if (HasSubtitles())
            {
                _videoPlayer.sendFrameReadyEvents = true;
            }
            else
            {
                _videoPlayer.sendFrameReadyEvents = false;
            }
            
            if (_disablePlayer)
            {
                PlayerController.Instance.AddPositionLock(this);
                PlayerController.Instance.AddInputLock(this);
            }

            _currentSubtitleIndex = 0;
            ClearSubtitle();
            
            // With no clip assigned the coroutine ends here, with no playback and no level load.
            if (_videoClipDefinition.VideoToShow != null && _videoPlayer != null)
            {
                _videoPlayer.source = VideoSource.VideoClip;
                _videoPlayer.clip    = _videoClipDefinition.VideoToShow;

                // A player without a target camera renders through the CameraMotor camera.
                if (_videoPlayer.targetCamera == null)
                {
                    _videoPlayer.targetCamera = CameraMotor.Instance.MyCamera;
                }

                _videoPrepared = false;
                _videoError = false;
                _videoDone = false;
                _audioHandle = 0;
                
                _videoPlayer.Prepare();

                while (!_videoPrepared && !_videoError)
                    yield return null;

                // After an error isPrepared is false, so play is skipped, but the stop, subtitle
                // clear and level load below still run.
                if (_videoPlayer.isPrepared)
                {
                    _videoPlayer.Play();
                    if (!string.IsNullOrEmpty(_videoClipDefinition.AudioFileToPlay))
                    {
                        _audioHandle = PlayfulAudio.PostEvent(_videoClipDefinition.AudioFileToPlay);
                    }
                        

                    // Waits until loopPointReached marks the clip's end, or until an error.
                    while (!_videoError && !_videoDone)
                        yield return null;
                }

                PlayfulAudio.Stop(_audioHandle);
                _videoPlayer.Stop();

                _currentSubtitleIndex = 0;
                ClearSubtitle();
                
                // An empty level name ends the sequence after playback without loading anything.
                if (!string.IsNullOrEmpty(_levelToLoad))
                    StartCoroutine(Game.LoadLevelAsync(_levelToLoad));
            }
        }
        
        private void ClearSubtitle()
        {
            _subtitleText.SetText(string.Empty);
            _subtitleOn = false;
        }

        private void SetSubtitle(string subtitle)
        {
            _subtitleLocalizeComponent.SetTerm(subtitle);
            _subtitleOn = true;
        }
        
        /// <summary>
        /// Example with entries {10,40} and {50,80}: frame 10 shows the first, frame 40 clears it
        /// and moves to the second, and frame 50 shows that one. A call that clears an entry never
        /// shows the next one in the same frame.
        /// </summary>
        public void OnFrameReady(VideoPlayer source, long frameIdx)
        {
            SubtitleEntry subtitleEntry = GetCurrentSubtitle();

            if (subtitleEntry == null)
                return;
            
            if (!_subtitleOn)
            {
                if (frameIdx >= subtitleEntry.StartFrame)
                {
                    SetSubtitle(subtitleEntry.StringToDisplay);
                }
            }
            else
            {
                if (frameIdx >= subtitleEntry.EndFrame)
                {
                    ClearSubtitle();
                    _currentSubtitleIndex++;
                }
            }
        }

        private void OnLoopPointReached(VideoPlayer source)
        {
            _videoDone = true;
        }
        
        private void OnVideoPrepared(VideoPlayer source)
        {
            _videoPrepared = true;
        }
        
        private void OnVideoError(VideoPlayer source, string message)
        {
            DebugPlayful.LogError("Failed to prepare video with error: " + message);
            _videoError = true;
        }
        
        private void Start()
        {
            if (_mode == ActivationMode.OnStart)
                StartCoroutine("DoVideoSequence");
        }

        private void Awake()
        {
            if (_mode == ActivationMode.OnAwake)
                StartCoroutine("DoVideoSequence");
        }

        private void OnEnable()
        {
            if (_mode == ActivationMode.OnEnable)
                StartCoroutine("DoVideoSequence");
        }
    }
}
