/*
 * Plays one cinematic of the configured type from the lifecycle hook that the mode picks. When
 * GameConfiguration is missing or its scene isn't ready, playback waits for OnAllScenesLoaded, and
 * that handler is removed on destroy. PlayVideo can also be called directly, which skips the wait.
 */
using I2.Loc;
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using TMPro;
using UnityEngine;
using UnityEngine.Video;

namespace Playful.SuperLucky.Ui
{
    public class PlayCinematicVideo : MonoBehaviour
    {
        private enum ActivationMode
        {
            /// <summary>
            /// Undefined matches no hook, so only a direct PlayVideo call starts the video.
            /// </summary>
            Undefined,
            OnAwake,
            OnEnable,
            OnStart
        }
        
        [SerializeField]
        private CinematicVideoType _videoType;

        [SerializeField] 
        private ActivationMode _mode;
        
        private void Awake()
        {
            if (_mode == ActivationMode.OnAwake)
                TryPlayVideo();
        }
        private void Start()
        {
            if (_mode == ActivationMode.OnStart)
                TryPlayVideo();
        }

        private void OnEnable()
        {
            // With OnEnable, each enable of the object tries to play again.
            if (_mode == ActivationMode.OnEnable)
                TryPlayVideo();
        }

        void OnDestroy()
        {
            GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
        }
        
        private void TryPlayVideo()
        {
            if (GameConfiguration.Instance == null || !GameConfiguration.Instance.IsSceneActiveAndReady)
                GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
            else
                PlayVideo();
        }

        private void OnAllScenesLoaded() 
            => PlayVideo();
        
        public void PlayVideo() 
            => CinematicVideo.Play(_videoType);
    }
}
