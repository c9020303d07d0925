using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.SuperLucky.EditorHelpers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace Playful.SuperLucky.Ui
{
    /// <summary>
    /// Caches the video player and audio source on Start; Update does no work, so no skip happens.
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
        }
    }
}
