/*
 * Shows the pre-level screen when its shared trigger fires and a HubDoorsManager exists, then lets
 * the player's answer decide whether the door portal's load sequence is enabled. Start takes the
 * default level from that sequence, and UpdatePreScreenLevelString can replace it for later
 * showings.
 */
using System.Collections;
using System.Collections.Generic;
using Playful.Unity.Events;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Sequences;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public class ShowPreLevelScreen : MonoBehaviour
    {
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)]
        private string _screenTrigger;
        [SerializeField]
        private LoadLevelSequence _doorPortalLoadLevelSequence;
        private string            _levelToTransitionTo;
        

        private void OnShowScreenTrigger()
        {
            if (HubDoorsManager.Instance != null)
            {
                StartCoroutine(DisplayScreen());
            }
        }

        private IEnumerator DisplayScreen()
        {
            UiPreLevelScreen.ShowLevel(_levelToTransitionTo);

            // Polls once per frame; the coroutine doesn't end until the screen reports a result
            // other than None.
            while (UiPreLevelScreen.GetLastShowResult() == UiPreLevelScreen.ShowLevelResult.None)
            {
                yield return null;
            }

            if (UiPreLevelScreen.GetLastShowResult() == UiPreLevelScreen.ShowLevelResult.Cancel)
            {
                _doorPortalLoadLevelSequence.enabled = false;
                yield break;
            }

            // Any result other than Cancel or StartLevel leaves the sequence's enabled state as it
            // was.
            if (UiPreLevelScreen.GetLastShowResult() == UiPreLevelScreen.ShowLevelResult.StartLevel)
            {
                _doorPortalLoadLevelSequence.enabled = true;
            }
        }

        public void UpdatePreScreenLevelString(string levelName)
        {
            _levelToTransitionTo = levelName;
        }

        // Use this for initialization
        void Start ()
        {
            _levelToTransitionTo = _doorPortalLoadLevelSequence.TransitionToLevel;
            SharedTrigger.Listen(this, OnShowScreenTrigger, _screenTrigger);
        }

    }
}
