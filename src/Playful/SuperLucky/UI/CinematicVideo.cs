/*
 * Plays a list of video clips in order as an intro or outro cinematic, each with an optional audio
 * event. Afterwards it can release player locks, record that the intro finished and load a next
 * scene. Awake registers the component in one of two static slots by its type. The static Play
 * sends a type to that instance, or to BinkUnityCinematic when the slot is empty. Play starts
 * DoVideoSequence as a coroutine, which waits on flags set by VideoPlayer callbacks, and IsPlaying
 * blocks a second start until the sequence ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

using Playful.Unity.Config;
using Playful.Unity.Audio;
using Playful.Unity.Bink;
using Playful.Unity.Debug;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.Records;

namespace Playful.SuperLucky.Ui
{
    public class CinematicVideo : MonoBehaviour
    {
        /// <summary>
        /// Class that holds the information about the video file to play and what dialogue to play during the video
        /// </summary>
        [System.Serializable]
        public class VideoClipDefinition {
            public VideoClip VideoToShow;
            public string AudioFileToPlay;
        }


        /// <summary>
        /// Set by Awake; a later Awake of the same type replaces the earlier instance.
        /// </summary>
        public static CinematicVideo IntroInstance { get; private set; }
        public static CinematicVideo OutroInstance { get; private set; }

        /// <summary>
        /// True while either registered instance is inside its sequence; a missing instance counts
        /// as not playing.
        /// </summary>
        public static bool AnyInstanceIsPlaying
        {
            get {
                return (IntroInstance != null && IntroInstance.IsPlaying)
                    || (OutroInstance != null && OutroInstance.IsPlaying);
            }
        }

        public static void Play(CinematicVideoType videoType) 
        {
            CinematicVideo videoInstance = null;
            switch(videoType)
            {
                case CinematicVideoType.Undefined:
                    // do nothing
                    return;

                case CinematicVideoType.Intro:
                    videoInstance = IntroInstance;
                    break; 

                case CinematicVideoType.Outro:
                    videoInstance = OutroInstance;
                    break;

                // Any enum value other than the three handled above throws.
                default:
                    throw new System.NotImplementedException(videoType.ToString());
            }

            if(videoInstance != null)
            {
                videoInstance.Play(); 
            }
            else
            {
                // If there is no instance, play the bink instead
                BinkUnityCinematic.Play(videoType);
            }
        }





        [SerializeField] CinematicVideoType _videoType;
        [SerializeField] List<VideoClipDefinition> _videosToShowWithSubtitles = new List<VideoClipDefinition>();

        [SerializeField] bool _disablePlayer = false;

        [SerializeField] bool _loadNextLevelAfterSequence = false;

        [SerializeField] string _nextLevelToLoad;

        // Internal class variables
        VideoPlayer _videoPlayer;
        VideoSource _videoSource;

        bool _videoPrepared = false;
        bool _videoError = false;
        bool _videoDone = false;
        int _currentVideoIndex = 0;

        uint _audioHandle;
        /// <summary>
        /// Set in Play and cleared at the end of DoVideoSequence, so sequences cannot overlap.
        /// </summary>
        public bool IsPlaying { get; private set; }
        bool _cancelVideo = false;


        /// <summary>
        /// Returns null once the index passes the end of the list, for example index 3 with three
        /// clips.
        /// </summary>
        private VideoClipDefinition GetCurrentVideo()
        {
            if (_currentVideoIndex >= _videosToShowWithSubtitles.Count)
            {
                return null;
            }
            return _videosToShowWithSubtitles[_currentVideoIndex];
        }

        /// <summary>
        /// Undefined types register in neither slot, so the static Play cannot reach them.
        /// </summary>
        void Awake()
        {
            switch(_videoType)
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
        /// Keeps the parent object, or this object if it has no parent, alive across scene loads,
        /// so the registered instance survives the level change started at the end of the sequence.
        /// </summary>
        void Start()
        {
            if (_videoType != CinematicVideoType.Undefined)
            {
                var gameObjectForDontDestroyOnLoad = this.gameObject;
                if(gameObjectForDontDestroyOnLoad.transform.parent != null)
                {
                    gameObjectForDontDestroyOnLoad = gameObjectForDontDestroyOnLoad.transform.parent.gameObject;
                }
                GameObject.DontDestroyOnLoad(gameObjectForDontDestroyOnLoad);
            }
        }

        void Update()
        {
        }

        /// <summary>
        /// Returns at once if a sequence is running. The flag is set before the coroutine starts,
        /// so a second call in the same frame is also ignored.
        /// </summary>
        public void Play() 
        {
            if (this.IsPlaying)
            {
                return;
            }

            this.IsPlaying = true;
            StartCoroutine(DoVideoSequence());
        }

        IEnumerator DoVideoSequence()
        {
            // Play transition sound
            PlayfulAudio.PostEvent("Level_Transition", null);


            if(_videoType == CinematicVideoType.Intro) {
                PlayfulAudio.PostEvent("Level_Transition_Fade_In", null);
            }

            _videoPlayer = this.GetComponent<VideoPlayer>();
            _videoPlayer.targetCamera = UnityEngine.Camera.main;
            _videoPlayer.playOnAwake = true;

            _videoPlayer.errorReceived += OnVideoError;
            _videoPlayer.prepareCompleted += OnVideoPrepared;
            _videoPlayer.frameReady += OnFrameReady;
            _videoPlayer.loopPointReached += OnLoopPointReached;

            // These locks are owned by this component and are removed after the loop under the
            // same flag.
            if (_disablePlayer)
            { 
                PlayerController.Instance.AddPositionLock(this);
                PlayerController.Instance.AddInputLock(this);
            }


            _currentVideoIndex = 0;
            if (_videoPlayer != null)
            {

                while(_currentVideoIndex < _videosToShowWithSubtitles.Count)
                {
                    _videoPlayer.sendFrameReadyEvents = false;
                    VideoClipDefinition clipdef = GetCurrentVideo();

                    _videoPlayer.source = VideoSource.VideoClip;
                    _videoPlayer.clip = clipdef.VideoToShow;

                    // clip may already be prepared (warmed up)
                    _videoPrepared = _videoPlayer.isPrepared;

                    // default settings for each clip, they may set to true
                    _videoError = false;
                    _videoDone = false;

                    _audioHandle = 0;

                    // Prepare is requested only when the clip is not already prepared;
                    // OnVideoPrepared then sets the flag that the wait loop below polls.
                    if (!_videoPrepared) 
                    {
                        _videoPlayer.Prepare();
                    }

                    // Waits one frame at a time until preparation completes or an error is
                    // reported.
                    while (!_videoPrepared && !_videoError) 
                    {
                        yield return null;
                    }

                    // If preparation failed, the clip is not played, but it is still stopped and
                    // the index advanced, so one bad clip moves on to the next.
                    if(_videoPlayer.isPrepared) 
                    {
                        _videoPlayer.time = 0;
                        _videoPlayer.Play();

                        if(string.IsNullOrEmpty(clipdef.AudioFileToPlay) == false) {
                            _audioHandle = PlayfulAudio.PostEvent(clipdef.AudioFileToPlay, null);
                            // A handle of zero counts as a failed post and is only logged; the
                            // video keeps playing.
                            if(_audioHandle == 0)
                            {
                                DebugPlayful.LogErrorFormat("Failed to PostEvent({0}) in {1} ({2})",
                                    clipdef.AudioFileToPlay,
                                    clipdef.VideoToShow.name,
                                    clipdef.VideoToShow.originalPath);
                            }
                        }

                        // Waits until the loop point callback marks the clip done, an error
                        // arrives, or the cancel flag is set.
                        while (!_cancelVideo && !_videoError && !_videoDone)
                        {
                            yield return null;
                        }
                    }

                    // Stop this clip, because Instant clips may not call back video done
                    PlayfulAudio.Stop(_audioHandle, 0f);
                    _videoPlayer.Stop();
                    
                    // Advanced after stopping, so the next pass loads the following clip.
                    _currentVideoIndex++;

                    if (_cancelVideo)
                    {
                        // Break out of play loop if video is canceled
                        break;
                    }
                }

                // Clearing these flags lets Play start a new sequence afterwards.
                IsPlaying = false;
                _cancelVideo = false;

                if (_disablePlayer)
                {
                    PlayerController.Instance.RemovePositionLock(this);
                    PlayerController.Instance.RemoveInputLock(this);
                }

                if (_loadNextLevelAfterSequence)
                {
                    // The achievement unlock and the Intro_Finished flag on the global blackboard
                    // happen only for intro videos, and only when the record manager and its
                    // blackboard exist. The scene load below does not depend on them.
                    if((SuperLuckyRecordManager.Instance != null) && (SuperLuckyRecordManager.Instance.GlobalBlackboard != null))
                    {
                        if (_videoType == CinematicVideoType.Intro) 
                        {
                            IAchievementHandler handler = TypeRegistry.Resolve<IAchievementHandler>();
                            if (handler != null) {
                                string achievementId = AchievementTable.AchievementIdToString(AchievementTable.Achievements.ACH_PROLOGUE);
                                handler.UnlockAchievement(achievementId);
                            }

                            SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool("Intro_Finished", true, this);
                        }
                    }
                    // The load goes through GameHook with LoadType.Start and is skipped when no
                    // scene name is set or no GameHook instance exists.
                    if (!string.IsNullOrEmpty(_nextLevelToLoad))
                    { 
                        if (GameHook.Instance != null)
                        {
                            GameHook.Instance.LoadScene(_nextLevelToLoad, GameHook.LoadType.Start);
                        }
                    }
                }            
            }
        }

        void OnFrameReady(VideoPlayer source, long frameIdx) 
        {
            
        }

        /// <summary>
        /// Fires when playback reaches the end of the clip, which ends the per-clip wait.
        /// </summary>
        void OnLoopPointReached(VideoPlayer source)
        {
            _videoDone = true;
        }

        void OnVideoPrepared(VideoPlayer source)
        {
            _videoPrepared = true;
        }

        /// <summary>
        /// Ends both the prepare wait and the playback wait for the current clip.
        /// </summary>
        void OnVideoError(VideoPlayer source, string message)
        {
            DebugPlayful.LogError("Failed to prepare video with error: "+ message);
            _videoError = true;
        }
    }
}
