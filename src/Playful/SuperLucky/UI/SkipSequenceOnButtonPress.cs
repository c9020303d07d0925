using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Input;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace Playful.SuperLucky.Ui
{
    /// <summary>
    /// Skips the video on a button press: the video and its sound stop and the game goes on as the
    /// video's end would, in the intro scene to the level that follows it.
    /// </summary>
    public class SkipSequenceOnButtonPress : MonoBehaviour
    {
        private const string _introScene = "LW_Intro_Cinematic";

        private VideoPlayer _videoPlayer;
        private AudioSource _audioSource;

        private void Start()
        {
            _videoPlayer  = GetComponent<VideoPlayer>();
            _audioSource = GetComponent<AudioSource>();
        }
        
        private void Update()
        {
            if (_videoPlayer == null || !_videoPlayer.isPlaying || !GlobalInputManager.IsProgressKeyDown)
            {
                return;
            }
            _videoPlayer.Stop();
            if (_audioSource != null)
            {
                _audioSource.Stop();
            }
            if (SceneManager.GetActiveScene().name == _introScene)
            {
                GameHook.Instance.LoadNextLevel(GameHook.LoadType.Start);
            }
        }
    }
}
