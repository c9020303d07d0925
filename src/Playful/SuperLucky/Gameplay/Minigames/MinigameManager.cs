/*
 * Runs a minigame's optional countdown, ends the minigame with a result, then fades out and starts
 * a level-loading sequence. While not paused, Update advances the timer. When it runs out, the
 * minigame ends with a configured result or, if that is turned off, a MinigameTimerEnd event goes
 * out instead. EndMinigame, also reached through an EndMinigameEvent, sends the end trigger and
 * MinigameOverEvent. It picks the reload loader for a loss and the completion loader otherwise.
 * With timer persistence on, the manager and its loaders outlive a scene reload and remove
 * themselves one second after loading begins.
 */
using System.Collections;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Sequences;
using Playful.Unity.Events;
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Gameplay.Minigames
{
    public class MinigameManager : MonoBehaviour
    {
        /// <summary>
        /// Sent on the global event node every time EndMinigame runs.
        /// </summary>
        public class MinigameOverEvent : CoreEvent
        {
            public MinigameManager.MinigameEndResult Result { get; private set; }
            
            public MinigameOverEvent(MinigameEndResult result)
            {
                Result = result;
            }
        }
        
        /// <summary>
        /// Received from the global event node; ends the minigame unless it is already over.
        /// </summary>
        public class EndMinigameEvent : CoreEvent
        {
            public MinigameManager.MinigameEndResult Result { get; private set; }
            
            public EndMinigameEvent(MinigameEndResult result)
            {
                Result = result;
            }
        }
        
        /// <summary>
        /// Sent when the timer runs out while _endMinigameOnTimerEnd is false.
        /// </summary>
        public class MinigameTimerEnd : CoreEvent
        {
            public MinigameTimerEnd()
            {
            }
        }

        /// <summary>
        /// Received from the global event node to reset the elapsed time to zero.
        /// </summary>
        public class RestartMinigameTimer : CoreEvent
        {
            public RestartMinigameTimer()
            {
            }
        }
        
        public enum MinigameEndResult
        {
            Win = 0,
            Lose,
            Draw,
            Invalid = -1
        }

        /// <summary>
        /// Countdown length in seconds; 0 or less disables the timer and leaves TimeRemaining at 0.
        /// </summary>
        [SerializeField, Header("End On Timer")]
        private float _minigameDuration;
        
        /// <summary>
        /// Keeps this manager and both loaders across scene loads, so a reload keeps the elapsed
        /// time instead of starting over.
        /// </summary>
        [SerializeField]
        private bool _persistTimerOnSceneReload;
        
        private float _minigameEndTimer;
        
        private bool _isPaused;
        private bool _isMinigameOver;

        /// <summary>
        /// Set when a load coroutine starts, so further input can't start a second one.
        /// </summary>
        private bool _isLoading;
        
        [SerializeField, Header("Transition"), FormerlySerializedAs("_levelLoader")]
        private LoadLevelSequence _minigameCompleteLevelLoader;
        
        [SerializeField]
        private LoadLevelSequence _reloadMinigameLevelLoad;

        [SerializeField] 
        private bool _endMinigameOnTimerEnd = true;
        
        [SerializeField] 
        private MinigameEndResult _minigameEndResultOnTimerEnd = MinigameEndResult.Lose;

        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true), Tooltip("Will send this trigger when the minigame ends.")]
        private string _endMinigameTriggerToSend;
        
        [SerializeField, Tooltip("Won't Fade / Transition until player presses A")]
        private bool _waitForInputBeforeLoading;

        private float _timeRemaining;
        public float TimeRemaining => _timeRemaining;

        void Start()
        {
            if (_persistTimerOnSceneReload)
            {
                if (_minigameCompleteLevelLoader != null)
                {
                    _minigameCompleteLevelLoader.gameObject.AddComponent<DoNotDestroyOnLoad>();
                }
            
                if (_reloadMinigameLevelLoad != null)
                {
                    _reloadMinigameLevelLoad.gameObject.AddComponent<DoNotDestroyOnLoad>();
                }

                // A freshly loaded manager has a timer under one second. When a persisted one
                // already exists, the new copy and its loaders remove themselves, so only the
                // persisted timer keeps running.
                if (FindObjectsOfType<MinigameManager>().Length > 1 && _minigameEndTimer < 1.0f)
                {
                    Destroy(gameObject);
                    
                    // Level loaders persist across loads, so they must be destroyed independently.
                    if (_minigameCompleteLevelLoader != null &&
                        _minigameCompleteLevelLoader.gameObject != gameObject)
                    {
                        Destroy(_minigameCompleteLevelLoader.gameObject);
                    }
                
                    if (_reloadMinigameLevelLoad != null &&
                        _reloadMinigameLevelLoad.gameObject != gameObject)
                    {
                        Destroy(_reloadMinigameLevelLoad.gameObject);
                    }
                
                    return;
                }
            }
            
            // Handlers are registered only by a manager that passes the duplicate check; OnDestroy
            // removes them.
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RegisterEventHandler<EndMinigameEvent>(OnEndMiniGameEvent);
                GlobalEvents.Node.RegisterEventHandler<RestartMinigameTimer>(OnRestartMinigameTimer);
            }
        }

        private void OnDestroy()
        {
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RemoveEventHandler<EndMinigameEvent>(OnEndMiniGameEvent);
                GlobalEvents.Node.RemoveEventHandler<RestartMinigameTimer>(OnRestartMinigameTimer);
            }
        }
        
        public void Pause()
        {
            _isPaused = true;
        }

        public void Resume()
        {
            _isPaused = false;
        }

        public void RestartTimer()
        {
            _minigameEndTimer = 0;
        }

        void Update()
        {
            // Pausing stops both the countdown and input-driven loading.
            if (!_isPaused)
            {
                // end minigame
                if (_minigameDuration > 0 && _minigameEndTimer < _minigameDuration)
                {
                    // E.g. with 60 s, elapsed 59.99 plus a 0.02 frame gives 60.01. That ends the
                    // minigame and leaves TimeRemaining at -0.01, and counting then stops.
                    _minigameEndTimer += Time.deltaTime;
                    _timeRemaining = _minigameDuration - _minigameEndTimer;
                    
                    if (_minigameEndTimer > _minigameDuration)
                    {
                        if (_endMinigameOnTimerEnd)
                        {
                            // After RestartTimer the countdown can run out again, but an ended
                            // minigame isn't ended a second time.
                            if (!_isMinigameOver)
                            {
                                EndMinigame(_minigameEndResultOnTimerEnd);
                            }
                        }
                        else if (GlobalEvents.HasInstance)
                        {
                            GlobalEvents.Node.SendExplicitEvent(new MinigameTimerEnd());
                        }
                    }
                }
                
                // Without any level loader, input-driven loading never runs.
                if (_minigameCompleteLevelLoader == null && _reloadMinigameLevelLoad == null)
                {
                    return;
                }
                
                // Interact is checked first, so it wins when both buttons go down in the same
                // frame.
                if (_isMinigameOver && _waitForInputBeforeLoading && !_isLoading && PlayerController.Instance != null)
                {
                    if (PlayerController.Instance.Input.InteractDown && _minigameCompleteLevelLoader != null)
                    {
                        _isLoading = true;
                        StartCoroutine(FadeOutAndLoadLevel(_minigameCompleteLevelLoader));
                    }
                    else if (PlayerController.Instance.Input.JumpDown && _reloadMinigameLevelLoad != null)
                    {
                        _isLoading = true;
                        StartCoroutine(FadeOutAndLoadLevel(_reloadMinigameLevelLoad));
                    }
                }
            }
        }

        void OnEndMiniGameEvent(EndMinigameEvent e)
        {
            if (_isMinigameOver)
                return;

            EndMinigame(e.Result);
        }

        void OnRestartMinigameTimer(RestartMinigameTimer e)
        {
            RestartTimer();
        }

        public void EndMinigame(MinigameEndResult result)
        {
            // Set first, so neither the timer nor EndMinigameEvent ends the minigame again.
            _isMinigameOver = true;

            if (!string.IsNullOrEmpty(_endMinigameTriggerToSend))
            {
                SharedTrigger.Send(_endMinigameTriggerToSend, gameObject, ClockworkTriggerType.Manual);
            }
            
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.SendExplicitEvent(new MinigameOverEvent(result));
            }

            // A loss uses the reload loader when one is set. Every other result, and a loss
            // without one, uses the completion loader, which may be null.
            LoadLevelSequence loadLevel = result == MinigameEndResult.Lose && _reloadMinigameLevelLoad != null
                ? _reloadMinigameLevelLoad
                : _minigameCompleteLevelLoader;
            
            // When waiting for input, Update starts the load instead.
            if (loadLevel != null && !_waitForInputBeforeLoading)
            {
                _isLoading = true;
                StartCoroutine(FadeOutAndLoadLevel(loadLevel));
            }
        }
        
        IEnumerator FadeOutAndLoadLevel(LoadLevelSequence loadLevelSequence)
        {
            // The fade-out finishes before the sequence is enabled.
            yield return GlobalFadeController.RequestFadeOut(this);
            if (loadLevelSequence != null)
            {
                loadLevelSequence.enabled = true;
                
                // With persistence, this manager and both loaders remove themselves one second
                // after the sequence is enabled.
                if (_persistTimerOnSceneReload)
                {
                    yield return new WaitForSeconds(1.0f);

                    if (_minigameCompleteLevelLoader != null)
                    {
                        Destroy(_minigameCompleteLevelLoader.gameObject);
                    }

                    if (_reloadMinigameLevelLoad != null)
                    {
                        Destroy(_reloadMinigameLevelLoad.gameObject);
                    }
                    Destroy(gameObject);
                }
            }
        }
    }
}
