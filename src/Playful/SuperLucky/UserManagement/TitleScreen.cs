/*
 * Runs the title screen: each time all scenes finish loading, it copies antialiasing onto the main
 * camera, picks the new-profile or existing-profile menu from the Intro_Finished blackboard flag,
 * and starts the matching Lucky or Book timeline. Menus live in _menuLists, indexed by
 * VisibleUiState, and one is shown at a time. An override state can replace the base menu for a
 * while and is tracked apart from it, so the base can change underneath. Preview buttons switch
 * timelines, and deleting the save clears hub data and forces a level load a frame later.
 */
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.DownloadableContent;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Ui;
using Playful.Unity;
using Playful.Unity.Config;
using Playful.Unity.Events;
using Playful.Unity.Storage;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityStandardAssets.ImageEffects;

namespace Playful.SuperLucky.UserManagement
{
    public class UserSignInCanceled
    {
    }

    public class TitleScreen : MonoBehaviour
    {
        public static bool UserWasSignedOut { get; set; }

        private const float BloopOutDuration = 0.2f;
        private const float BloopInDuration = 0.25f;

        private static readonly string SignedOutDescriptionLoc = "TitleScreen_profilechanged";
        private static readonly string ConfirmLoc = "generic_confirm";

        /// <summary>
        /// Indexed by the VisibleUiState value, so entry 1 must be the new-profile menu, 2 the
        /// existing-profile menu and 3 the controller-input menu; Invalid (-1) is never used as an
        /// index.
        /// </summary>
        [SerializeField] private List<GameObject> _menuLists;

        [SerializeField] private UIButton _startNewGameButton;
        [SerializeField] private UIButton[] _buttonsToShowLuckyPreview;
        [SerializeField] private UIButton[] _buttonsToShowBookPreview;

        [SerializeField] private PlayableDirector _showLuckyDirector;
        [SerializeField] private PlayableDirector _showBookDirector;

        [SerializeField] private TextMeshProUGUI _userNameText;

        /// <summary>
        /// UserStateManager loads this scene by name to send the game back here when the primary
        /// user is no longer logged in.
        /// </summary>
        public const string SceneName = "TitleScreen";
        
        private ActivePreview _activePreview;
        private VisibleUiState _visibleUiState;
        /// <summary>
        /// Invalid means no override is active.
        /// </summary>
        private VisibleUiState _overrideVisibleUiState = VisibleUiState.Invalid;

        AnimationCurve _transitionInAnimCurve = AnimationCurve.Linear(0, 1.5f, 1, 1);
        AnimationCurve _transitionOutAnimCurve = AnimationCurve.Linear(0, 1.1f, 1, 0);

        private void OnDestroy()
        {
            ApplicationEvents.RemoveEventHandler<UiHubTable.SaveDeleted>(OnSaveDeleted);
            GameConfiguration.OnAllScenesLoaded -= OnSceneActivated;
        }

        private void Awake()
        {
            // Setup waits for the all-scenes-loaded callback instead of running in Awake;
            // OnDestroy removes the subscription.
            GameConfiguration.OnAllScenesLoaded += OnSceneActivated;
        }

        private void OnSceneActivated()
        {
            _userNameText.gameObject.SetActive(false);

            Initialize();

            ApplicationEvents.Node.RegisterEventHandler<UiHubTable.SaveDeleted>(OnSaveDeleted);

            for (int i = 0; i < _buttonsToShowBookPreview.Length; i++)
            {
                if (_buttonsToShowBookPreview[i] != null)
                {
                    _buttonsToShowBookPreview[i].Events.RegisterEventHandler<UISelectEvent>(OnBookPreviewButtonSelected);
                }
            }

            for (int i = 0; i < _buttonsToShowLuckyPreview.Length; i++)
            {
                if (_buttonsToShowLuckyPreview[i] != null)
                {
                    _buttonsToShowLuckyPreview[i].Events.RegisterEventHandler<UISelectEvent>(OnLuckyPreviewButtonSelected);
                }
            }
        }

        #region Data

        private void Initialize()
        {
            // Reset to Invalid so the first ChangeUiState has no previous menu to hide; every list
            // is also switched off below.
            _visibleUiState = VisibleUiState.Invalid;

            UnityEngine.Camera mainCamera = UnityEngine.Camera.main;
            if (mainCamera != null)
            {
                GameObject prefab = ResourceLoader.Load<GameObject>("Prefabs/Camera/AntialisingSettings");
                if (prefab != null)
                {
                    Antialiasing effect = prefab.GetComponent<Antialiasing>();
                    // Done only when both a main camera and the prefab exist; the prefab's
                    // Antialiasing settings are copied onto the camera object.
                    HelperFunctions.CopyComponent(effect, mainCamera.gameObject);
                }
            }

            for (int i = 0; i < _menuLists.Count; i++)
            {
                _menuLists[i].SetActive(false);
            }

            var recordManager = SuperLuckyRecordManager.Instance;

            // Perform scene initialization
            var blackboard = recordManager.GlobalBlackboard;
            // Example: with Intro_Finished true, list 2 is shown and the book timeline plays;
            // otherwise list 1 is shown and the Lucky timeline plays.
            if (blackboard.IsBoolTrue("Intro_Finished"))
            {
                ChangeUiState(VisibleUiState.ExistingProfile);
                ChangeActivePreview(ActivePreview.Book);
            }
            else
            {
                ChangeUiState(VisibleUiState.NewProfile);
                ChangeActivePreview(ActivePreview.Lucky);
            }
        }

        #endregion

        #region Event Handling

        private void OnBookPreviewButtonSelected(UISelectEvent e)
        {
            // Switches only when the other preview is playing, so moving between buttons of the
            // same group does not restart the timeline.
            if (e.Selected &&_activePreview == ActivePreview.Lucky)
            {
                ChangeActivePreview(ActivePreview.Book);
            }
        }

            private void OnLuckyPreviewButtonSelected(UISelectEvent e)
        {
            if (e.Selected && _activePreview == ActivePreview.Book)
            {
                ChangeActivePreview(ActivePreview.Lucky);
            }
        }

        private void ChangeActivePreview(ActivePreview newActivePreview)
        {
            // Both are stopped first, so at most one timeline plays afterwards.
            _showBookDirector.Stop();
            _showLuckyDirector.Stop();

            switch(newActivePreview)
            {
                case ActivePreview.Book:
                    _showBookDirector.Play();
                    break;
                case ActivePreview.Lucky:
                    _showLuckyDirector.Play();
                    break;
            }

            _activePreview = newActivePreview;
        }

        #endregion

        #region UI

        /// <summary>Only one override state is supported for now.</summary>
        private void SetOverrideUiState(VisibleUiState overrideState)
        {
            // Example: with base NewProfile (1) and override NeedControllerInput (3), list 1 is
            // hidden and list 3 shown; clearing with Invalid hides list 3 and shows the base list
            // as it stands at that moment.
            if (overrideState == VisibleUiState.Invalid)
            {
                UpdateUiState(_overrideVisibleUiState, _visibleUiState);
            }
            else if (_overrideVisibleUiState == VisibleUiState.Invalid)
            {
                UpdateUiState(_visibleUiState, overrideState);
            }
            else
            {
                //Already has an override state
                UpdateUiState(_overrideVisibleUiState, overrideState);
            }

            _overrideVisibleUiState = overrideState;
        }

        /// <param name="newVisibleUiState">UI state to switch to.</param>
        private void ChangeUiState(VisibleUiState newVisibleUiState)
        {
            // While an override is shown, the new base is only remembered; it becomes visible when
            // the override is cleared.
            if (_overrideVisibleUiState != VisibleUiState.Invalid)
            {
                _visibleUiState = newVisibleUiState;
            }
            else
            {
                UpdateUiState(_visibleUiState, newVisibleUiState);
                _visibleUiState = newVisibleUiState;
            }
        }

        /// <summary>
        /// Equal states change nothing; an Invalid state on either side skips that side, and the
        /// previous list is hidden only if it is active.
        /// </summary>
        private void UpdateUiState(VisibleUiState previousState, VisibleUiState newState)
        {
            // Run only if we're switching to another state.
            if (newState != previousState)
            {
                // Hide the state we'll no longer use.
                if (previousState != VisibleUiState.Invalid && _menuLists[(int)previousState].activeSelf)
                {
                    _menuLists[(int)previousState].SetActive(false);
                }

                // Show the state we'll use.
                if (newState != VisibleUiState.Invalid)
                {
                    _menuLists[(int)newState].SetActive(true);
                }
            }
        }

        private enum ActivePreview
        {
            Lucky,
            Book,
        }

        private enum VisibleUiState
        {
            NoProfile      = 0, // Unused
            NewProfile     = 1,
            ExistingProfile= 2,
            NeedControllerInput = 3,
            Invalid        = -1,
        }

        #endregion

        private void OnSaveDeleted(UiHubTable.SaveDeleted e)
        {
            // Don't let any of the title screen data inform the hub bg visuals
            SuperLuckyRecordManager.Instance.SaveFileJustWiped = true;
            SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.SetValue(string.Empty);

            StartCoroutine(DelayReinitialize());
        }

        IEnumerator DelayReinitialize()
        {
            // Waits one frame before starting the level load.
            yield return null;

            // Fall back to a default state because the title screen w/ save file wasn't working
            UILoadLevelOnClick loadLevelButton = _startNewGameButton.GetComponentInChildren<UILoadLevelOnClick>();
            // Needs a UILoadLevelOnClick under the start-new-game button; its forced load runs as
            // a coroutine on this component.
            StartCoroutine(loadLevelButton.ForceDoLevelLoad());
        }

        private void OnPrimaryUserStateChanged(PrimaryUserStateChangedEvent e)
        {
            if(e.User != null)
            {
            }
        }

        private void OnUserSignInCanceled(UserSignInCanceled e)
        {
        }

        private void RefreshUserNameText()
        {

        }
    }
}
