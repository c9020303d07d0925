/*
 * Ticks every playing PlayfulPlayable from one registered manager instance, keeping separate lists
 * for playables ticked in Update and those ticked in FixedUpdate. Playables reach it only through
 * the static PlayPlayable and StopPlayable, which return false and do nothing while no manager has
 * run Awake. Adding a playable turns the component on, and removing the last entry from both lists
 * turns it off, so the Update and FixedUpdate loops run only while something is playing. Each
 * playable gets scaled or unscaled frame time, as its RespectTimeScale asks.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = Playful.Unity.Debug.DebugPlayful;

namespace Playful.SuperLucky.Gameplay
{
    /// <summary>
    /// Handles the tracking and the ticking each PlayfulPlayable.
    /// Shouldn't need to be messed with.
    /// </summary>
    public class PlayfulPlayableManager : MonoBehaviour
    {
        private static PlayfulPlayableManager Instance { get; set; }

        private readonly List<PlayfulPlayable> _activeUpdatePlayables = new List<PlayfulPlayable>();
        private readonly List<PlayfulPlayable> _activeFixedUpdatePlayables = new List<PlayfulPlayable>();

        #region Unity Messages
        private void Awake()
        {
            // A second manager logs an error and returns early, so the first one stays the
            // Instance that every playable registers with.
            if(Instance != null)
            {
                UnityEngine.Debug.LogErrorFormat("PlayfulPlayableManager an instance already exists");
                return;
            }
            Instance = this;

            // Starts disabled so Unity skips Update and FixedUpdate until PlayPlayableInternal
            // adds the first playable.
            enabled = false;
        }

        private void FixedUpdate()
        {
            // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed timestep.
            float dt = Time.deltaTime;
            float unscaledDt = Time.unscaledDeltaTime;
            // Runs backwards because a Tick that finishes can call StopPlayable and remove the
            // current entry; later entries, already ticked, shift down and the indices still to
            // visit stay valid.
            for (int i = _activeFixedUpdatePlayables.Count - 1; i >= 0; i--)
            {
                _activeFixedUpdatePlayables[i].Tick(_activeFixedUpdatePlayables[i].RespectTimeScale ? dt : unscaledDt);
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            float unscaledDt = Time.unscaledDeltaTime;
            for (int i = _activeUpdatePlayables.Count - 1; i >= 0; i--)
            {
                _activeUpdatePlayables[i].Tick(_activeUpdatePlayables[i].RespectTimeScale ? dt : unscaledDt);
            }
        }
        #endregion

        #region Instance Methods
        private void PlayPlayableInternal(PlayfulPlayable playable)
        {
            // Stop picks its list with the same property, so UseFixedUpdate has to return the same
            // value while the playable is playing or its entry stays in the other list.
            if (playable.UseFixedUpdate)
            {
                // The Contains check stops a playable from being ticked twice per frame when it is
                // played again while already in the list, such as when its direction is switched.
                if (!_activeFixedUpdatePlayables.Contains(playable))
                    _activeFixedUpdatePlayables.Add(playable);
            }
            else
            {
                if (!_activeUpdatePlayables.Contains(playable))
                    _activeUpdatePlayables.Add(playable);
            }

            enabled = true;
        }

        private void StopPlayableInternal(PlayfulPlayable playable)
        {
            if (playable.UseFixedUpdate)
            {
                _activeFixedUpdatePlayables.Remove(playable);
            }
            else
            {
                _activeUpdatePlayables.Remove(playable);
            }

            // Recomputed after every removal so the manager turns off only once both lists are
            // empty.
            enabled = _activeUpdatePlayables.Count > 0 || _activeFixedUpdatePlayables.Count > 0;
        }
        #endregion

        #region Static Logic
        public static bool PlayPlayable(PlayfulPlayable playable)
        {
            if (Instance != null)
            {
                Instance.PlayPlayableInternal(playable);
                return true;
            }

            return false;
        }

        public static bool StopPlayable(PlayfulPlayable playable)
        {
            if (Instance != null)
            {
                Instance.StopPlayableInternal(playable);
                return true;
            }

            return false;
        }
        #endregion
    }
}
