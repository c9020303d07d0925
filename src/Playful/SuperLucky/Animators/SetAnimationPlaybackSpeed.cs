/*
 * Sets this object's Animator to a fixed playback speed at start. When music sync is on, it resets
 * the speed every frame so the current clip spans the set number of beats at the music's tempo.
 */
using UnityEngine;
using Playful.Unity.Audio;
using Playful.Unity.Events;

namespace Playful.SuperLucky.Animators
{
    public class SetAnimationPlaybackSpeed : MonoBehaviour
    {
        [Tooltip("The animation layer for the animation.  Almost always should be 0.")]
        [SerializeField]
        public int _animationLayer;

        [Tooltip("The default playback speed for the animation.  Use this to scale the speed of playback (2.0 = 2X speed).")]
        [SerializeField]
        public float _defaultPlaybackSpeed = 1.0f;

        [Tooltip("Sync with music?")]
        [SerializeField]
        public bool _syncWithMusicTempo;

        [Tooltip("How many music beats is the full animation supposed to play in?  Only used if we sync to music.")]
        [SerializeField]
        public int _defaultMusicBeatsInAnimation = 1;

        private Animator _animator;

        private void Start()
        {
            _animator = GetComponent<Animator>();
            if (_animator != null)
            {
                _animator.speed = _defaultPlaybackSpeed;
            }
        }

        void Update()
        {
            if (_animator != null && _syncWithMusicTempo)
            {
                // Only the first clip on the layer counts; when none is playing, the speed is left
                // as it was.
                var animationClips = _animator.GetCurrentAnimatorClipInfo(_animationLayer);
                if (animationClips.Length > 0)
                {
                    var animationClip = animationClips[0].clip;
                    // Example: a 2 s clip at default speed 1 over 4 beats lasts 2 s, which is 0.5
                    // s per beat and gives 120 BPM. The audio system turns that into a normalized
                    // tempo, which replaces the speed set in Start.
                    float animationSecondsPerIteration = animationClip.length / _defaultPlaybackSpeed;
                    float desiredAnimationBPM = 60.0f / (animationSecondsPerIteration / _defaultMusicBeatsInAnimation);

                    _animator.speed = PlayfulAudio.GetNormalizedMusicPlaybackTempo(desiredAnimationBPM);
                }
            }
        }
    }
}
