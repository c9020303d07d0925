/*
 * Drives the hub title screen and the chapter map that sits on it, either as the front end or
 * loaded additively over gameplay as a pause-menu map. Start checks the scene references and runs
 * a coroutine that waits for the profile, input and shamrock display. It then places the map
 * cursor at the last visited hub, or at the book for a new game, and enters the title or map
 * state. Each frame Update sends input to the handler for the current TableState, unless a cursor,
 * revelation or outro sequence holds the shared _isPlayingMutuallyExclusiveSequence flag. Static
 * members keep the usage mode and cached render settings across scene loads, so the pause-menu
 * path can hide the gameplay scene's lights, fog, sun and camera and restore them after the
 * unload.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using Cinemachine;
using Playful;
using Playful.SuperLucky.Ui.MapScreen;
using Playful.Unity.Debug;
using Playful.SuperLucky;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Utility;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.UI;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.UserManagement;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.DownloadableContent;
using Playful.SuperLucky.PostProcess;
using Playful.Unity.Audio;

namespace Playful.SuperLucky.Ui
{
    public class UiHubTable : MonoBehaviour
    {
        /// <summary>
        /// Chooses how the table behaves on Menu and on unload: FrontEnd goes back to the title,
        /// while PauseMenu tears down the additive scene and restores the gameplay render settings.
        /// </summary>
        public enum UsageMode
        {
            FrontEnd,
            PauseMenu,
        }

        /// <summary>
        /// InControl action set for this screen, kept apart from the shared UI actions so the
        /// action bar can show only the controls that are valid in the current state.
        /// </summary>
        private class Actions : PlayerActionSet
        {
            /// <summary>
            /// Selects which actions GetValidActions reports to the action bar; NoAction and
            /// MapPauseMenu both report none.
            /// </summary>
            public enum ActionState
            {
                NoAction,
                Title,
                Map,
                MapPauseMenu,
            }

            public ActionState State { get; private set; }

            public PlayerTwoAxisAction MapNavigate;
            public PlayerAction Confirm;
            public PlayerAction Menu;
            public PlayerAction ReplayIntro;

            /// <summary>
            /// MapNavigate takes its four directions from the shared UI actions, so it follows
            /// whatever bindings those actions carry; the strings are localization keys shown on
            /// the action bar.
            /// </summary>
            public Actions()
                : base()
            {
                var uiActions = UIInputManager.GetActions();

                MapNavigate = CreateTwoAxisPlayerAction(uiActions.Left, uiActions.Right, uiActions.Down, uiActions.Up, "keybind_map_navigate");
                Confirm = CreatePlayerAction("Confirm", "generic_confirm");
                Menu = CreatePlayerAction("Menu", "menu_title_screen_MainMenu");
                ReplayIntro = CreatePlayerAction("ReplayIntro", "menu_title_screen_MainMenu");
            }

            /// <summary>
            /// Adds default bindings only to Menu and Confirm; MapNavigate takes its input from the
            /// UI actions and ReplayIntro gets no binding here. Must be called once after
            /// construction.
            /// </summary>
            public void Initialize()
            {
                Menu.AddDefaultBinding(InputControlType.Action2);
                Menu.AddDefaultBinding(Key.Escape);

                Confirm.AddDefaultBinding(InputControlType.Action1);
                Confirm.AddDefaultBinding(Key.PadEnter);
                Confirm.AddDefaultBinding(Key.Return);
            }

            public void ChangeState(ActionState newState)
            {
                if (State == newState)
                {
                    return;
                }

                State = newState;
            }

            /// <summary>
            /// Builds the list the action bar displays. Title gives navigate and confirm, Map gives
            /// navigate, menu and confirm, and any other state gives an empty array.
            /// </summary>
            public IInputControl[] GetValidActions()
            {
                var actions = new List<IInputControl>();

                switch (State)
                {
                    default:
                    {
                        break;
                    }
                    case ActionState.Title:
                    {
                        actions.Add(MapNavigate);
                        actions.Add(Confirm);
                        break;
                    }
                    case ActionState.Map:
                    {
                        actions.Add(MapNavigate);
                        actions.Add(Menu);
                        actions.Add(Confirm);
                        break;
                    }
                }

                return actions.ToArray();
            }
        }

        /// <summary>
        /// Empty message type raised through ApplicationEvents to tell the table that the save data
        /// was wiped; it carries no data.
        /// </summary>
        public class SaveDeleted
        {
            public SaveDeleted()
            {
            }
        }

        /// <summary>
        /// Name used both to reload this scene and to load or unload it additively in pause-menu
        /// mode, so it must match the scene asset.
        /// </summary>
        public const string SceneName = "HubTitleScreen";

        public static UiHubTable Instance { get; private set; }
        /// <summary>
        /// Default Cinemachine blend length in seconds, reapplied to the brain in Start and on
        /// every Update so that changes in the inspector apply at once.
        /// </summary>
        [SerializeField] private float _virtualCameraBlendTime = 0.5f;
        /// <summary>
        /// Audio event posted on each change to the title or map state; when empty no sound is
        /// posted.
        /// </summary>
        [SerializeField] private string _sfxStateTransition;

        [SerializeField] private MapScreen.TableNode _titleNode;
        [SerializeField] private UIList _titleButtonList;
        [SerializeField] private GameObject _titleCanvasObjectContainer;

        [SerializeField] private MapScreen.TableNode _bookNode;
        /// <summary>
        /// One entry per map node with its outgoing paths. Entry 0 is the default current node, so
        /// the list must not be empty once initialization runs.
        /// </summary>
        [SerializeField] private List<MapNodePathsTuple> _mapNavigationList;
        [SerializeField] private GameObject _mapCanvasObjectContainer;

        [SerializeField] private UIActionBar _actionBar;
        [SerializeField] private MapScreen.MapCursor _mapCursor;

        [SerializeField] private CinemachineBrain _cinemachineBrain;
        [SerializeField] private GameObject _hudPrefab;
        [SerializeField] private GameObject _hudCameraGameObject;

        /// <summary>
        /// Static so the mode chosen by LoadInPauseMenuMode before the scene load is already set
        /// when this object starts; OnDestroy resets it to FrontEnd.
        /// </summary>
        private static UsageMode _usageMode = UsageMode.FrontEnd;
        /// <summary>
        /// Lives across scene reloads. Only the very first showing after boot is forced onto the
        /// title; later showings may open straight on the map.
        /// </summary>
        private static bool _hasShownOnceAfterColdBoot = false;
        private bool _isInitialized;

        /// <summary>
        /// Starts at TableState.Invalid, the enum default, so the first ChangeState call always
        /// goes through.
        /// </summary>
        private TableState _state;

        private MapNodePathsTuple _currNodePathsTuple;
        private CinemachineVirtualCamera _currVirtualCamera;

        private Actions _actions;
        private bool _wasGamepadLastDeviceUsed;

        private Coroutine _initializeCoroutine;

        private GameObject _hud;

        /// <summary>
        /// Shared lock taken by the intro, outro, revelation and entitlement coroutines. Each waits
        /// until the lock is clear, then sets it, and Update ignores input while it is set.
        /// Coroutines resume one at a time on the main thread, so no other sequence can run between
        /// the end of the wait and the set.
        /// </summary>
        private bool _isPlayingMutuallyExclusiveSequence;
        /// <summary>
        /// True when the profile has no last visited hub; the cursor and camera then start at the
        /// book and the intro plays in FromBook style.
        /// </summary>
        private bool _isNewGame;

        [SerializeField] private SunLight _sunLight;
        [SerializeField] private GlobalFogControl _fogControl;
        /// <summary>
        /// Static caches filled before the additive load in pause-menu mode and read after the
        /// unload, when this instance may already be gone.
        /// </summary>
        private static SunLight _prevSunLight;
        private static GlobalFogControl _prevFogControl;

        private static ShadowQuality _prevShadowQuality;
        private static ShadowResolution _prevShadowResolution;
        private static int _prevPixelLightCount;
        public static Light[] _prevActiveLights = new Light[0];

        /// <summary>
        /// Instance is published here so the wait loop in LoadInPauseMenuMode can see the table as
        /// soon as the scene's objects wake. The entitlement subscription made here is removed in
        /// OnDestroy.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            Game.EnsureSetup();

            DownloadableContentStateManager.OnEntitlementsChanged += OnEntitlementsChanged;
        }

        private void Start()
        {
            if (_cinemachineBrain == null)
            {
                DebugPlayful.LogError("UiHubTable::Start CinemachineBrain is missing on the main camera");
            }
            else
            {
                // Applies the configured blend time to the brain's default blend, which decides
                // how long each camera switch in ChangeVirtualCamera takes to blend.
                _cinemachineBrain.m_DefaultBlend.m_Time = _virtualCameraBlendTime;

                // Adds an audio listener to the brain's object only when the loaded scenes have
                // none, so the additive pause-menu load does not add a second listener.
                var audioListener = FindObjectOfType(typeof(AkAudioListener)) as AkAudioListener;
                if (audioListener == null)
                {
                    _cinemachineBrain.gameObject.AddComponent<AkAudioListener>();
                }
            }

            ApplicationEvents.Node.RegisterEventHandler<PrimaryUserStateChangedEvent>(OnPrimaryUserStateChanged);
            ApplicationEvents.Node.RegisterEventHandler<UserSignInCanceled>(OnUserSignInCanceled);
            ApplicationEvents.Node.RegisterEventHandler<SaveDeleted>(OnSaveDeleted);

            Initialize();
        }

        /// <summary>
        /// Undoes each subscription made in Awake, Start and InitializeCoroutine. It resets the
        /// static usage mode and Instance so that a later front-end load starts clean.
        /// </summary>
        private void OnDestroy()
        {
            DownloadableContentStateManager.OnEntitlementsChanged -= OnEntitlementsChanged;

            ApplicationEvents.RemoveEventHandler<PrimaryUserStateChangedEvent>(OnPrimaryUserStateChanged);
            ApplicationEvents.RemoveEventHandler<UserSignInCanceled>(OnUserSignInCanceled);
            ApplicationEvents.RemoveEventHandler<SaveDeleted>(OnSaveDeleted);

            var inputActions = UIInputManager.GetActions();
            if (inputActions != null)
            {
                UIInputManager.GetActions().OnLastInputTypeChanged -= InputTypeChanged;
            }
            if (_actions != null)
            {
                _actions.OnLastInputTypeChanged -= InputTypeChanged;
                _actions.Destroy();
            }

            _usageMode = UsageMode.FrontEnd;

            Instance = null;
        }

        /// <summary>
        /// Any missing required reference logs an error and returns with _isInitialized left false.
        /// Entitlement changes, save deletion and FocusOnMap are then ignored. A run that is
        /// already in progress is stopped, so a call made after a save wipe restarts the setup from
        /// the beginning.
        /// </summary>
        private void Initialize()
        {
            _isInitialized = false;

            if (_titleNode == null)
            {
                DebugPlayful.LogError("UiHubTable::Initialize() failed because _titleNode is null!");
                return;
            }

            if (_titleButtonList == null)
            {
                DebugPlayful.LogError("UiHubTable::Initialize() failed because _titleButtonList is null!");
                return;
            }

            if (_titleCanvasObjectContainer == null)
            {
                DebugPlayful.LogError("UiHubTable::Initialize() failed because _titleCanvasObjectContainer is null!");
                return;
            }

            if (_mapNavigationList == null)
            {
                DebugPlayful.LogError("UiHubTable::Initialize() failed because _mapNavigationList is null!");
                return;
            }

            if (_hudPrefab == null)
            {
                DebugPlayful.LogError("UiHubTable::Initialize() failed because _hudPrefab is null!");
                return;
            }

            if (_actionBar == null)
            {
                DebugPlayful.LogError("UiHubTable::Initialize() failed because _actionBar is null!");
                return;
            }

            if (_mapCanvasObjectContainer == null)
            {
                DebugPlayful.LogError("UiHubTable::Initialize() failed because _mapCanvasObjectContainer is null!");
                return;
            }

            if (_initializeCoroutine != null)
            {
                StopCoroutine(_initializeCoroutine);
                _initializeCoroutine = null;
            }

            _initializeCoroutine = StartCoroutine(InitializeCoroutine());
        }

        /// <summary>
        /// Each wait loop yields one frame at a time until its dependency exists. Nothing below may
        /// run before the profile and input actions are ready, because both the cursor placement
        /// and the action bar need them.
        /// </summary>
        private IEnumerator InitializeCoroutine()
        {
            while (!SuperLuckyRecordManager.IsProfileLoaded)
            {
                yield return null;
            }

            while (UIInputManager.Instance == null || UIInputManager.GetActions() == null)
            {
                yield return null;
            }
            _wasGamepadLastDeviceUsed = PlayerInputManager.WasGamepadLastDeviceUsed;

            // Initialize can run more than once, so the previous action set is unhooked and
            // destroyed before a new one is built; otherwise both sets would raise
            // InputTypeChanged.
            if (_actions != null)
            {
                _actions.OnLastInputTypeChanged -= InputTypeChanged;
                _actions.Destroy();
            }
            _actions = new Actions();
            _actions.Initialize();
            _actions.OnLastInputTypeChanged += InputTypeChanged;
            // Removing before adding keeps exactly one subscription on the shared UI actions
            // across repeated initializations.
            UIInputManager.GetActions().OnLastInputTypeChanged -= InputTypeChanged;
            UIInputManager.GetActions().OnLastInputTypeChanged += InputTypeChanged;

            // Reuses a HUD already present under that tag, as when loaded over gameplay; it
            // creates one from the prefab only when none is found.
            _hud = UniqueTag.GetObject("FlatscreenHUD");
            if (_hud == null)
            {
                _hud = GameObject.Instantiate(_hudPrefab, Vector3.zero, Quaternion.identity);
            }

            while (UiShamrockDisplay.Instance == null)
            {
                yield return null;
            }

            // Default current node when no last hub is recorded or when the recorded scene matches
            // no chapter node.
            _currNodePathsTuple = _mapNavigationList[0];

            string lastHub = string.Empty;
            if (SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub != null)
            {
                lastHub = SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.GetValue();
            }

            Vector3 cursorStartingPos;
            // An empty or missing last visited hub means a new game: the cursor starts at the
            // book's origin and the book camera is shown.
            if (string.IsNullOrEmpty(lastHub))
            {
                _isNewGame = true;
                cursorStartingPos = _bookNode.OriginLocator.position;

                ChangeVirtualCamera(_bookNode.VirtualCamera);
            }
            else
            {
                _isNewGame = false;
                // When the saved scene name matches no chapter node, the first list entry stays
                // current and the cursor is placed on that node.
                var tuple = FindMapNodePathTupleFromSceneName(lastHub);
                if (tuple != null)
                {
                    _currNodePathsTuple = tuple;

                    ChangeVirtualCamera(_currNodePathsTuple.Node.VirtualCamera);
                }

                cursorStartingPos = GetNodePosition(_currNodePathsTuple);
            }
            _mapCursor.ForceSetPosition(cursorStartingPos);
            UpdateUiShamrockDisplay(_currNodePathsTuple);

            // Only the first showing after boot is forced to the title. Later, for example when it
            // is reloaded or opened as the pause menu, a recorded last hub or the Intro_Finished
            // blackboard flag opens the map directly; a new game without that flag still gets the
            // title.
            TableState initialState = TableState.ShowingTitle;
            if (_hasShownOnceAfterColdBoot)
            {
                if (!string.IsNullOrEmpty(lastHub) || SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue("Intro_Finished"))
                {
                    initialState = TableState.ShowingMap;
                }
            }
            _hasShownOnceAfterColdBoot = true;

            ChangeState(initialState);

            _isInitialized = true;
        }

        /// <summary>
        /// Refreshes every node before any path, and does not stop early, so each item in the list
        /// is updated.
        /// </summary>
        private void UpdateMapUnlockStatuses()
        {
            foreach (var item in _mapNavigationList)
            {
                item.Node.UpdateUnlockStatus();
            }

            foreach (var item in _mapNavigationList)
            {
                foreach (var pathContainer in item.PathContainers)
                {
                    pathContainer.Path.UpdateUnlockStatus();
                }
            }
        }

        /// <summary>
        /// Pre-scans so that the half-second pause and the camera return happen only when at least
        /// one node has something to present. Nodes are presented in list order. The camera moves
        /// only to nodes that have revelations, but each node's present coroutine is still awaited,
        /// and at the end the camera returns to the current node.
        /// </summary>
        private IEnumerator PlayAllLatestRevelationsSequence()
        {
            var hasAtLeastOneRevelation = false;
            foreach (var tuple in _mapNavigationList)
            {
                if (tuple.Node.HasAnyLatestRevelationsToPresent())
                {
                    hasAtLeastOneRevelation = true;
                    break;
                }
            }

            if (hasAtLeastOneRevelation)
            {
                // Realtime wait, so the pause still runs when Time.timeScale is zero, as it may be
                // in pause-menu mode.
                yield return new WaitForSecondsRealtime(0.5f);

                foreach (var tuple in _mapNavigationList)
                {
                    if (tuple.Node.HasAnyLatestRevelationsToPresent())
                    {
                        ChangeVirtualCamera(tuple.Node.VirtualCamera);
                    }

                    yield return StartCoroutine(tuple.Node.PresentAllLatestRevelations());
                }

                ChangeVirtualCamera(_currNodePathsTuple.Node.VirtualCamera);
            }
        }

        /// <summary>
        /// Resets each node's revelations, passing doSave through, and then reloads this scene.
        /// Anything that runs after this call works on a scene that is about to be replaced.
        /// </summary>
        public void ResetAllMapRevelations(bool doSave = false)
        {
            foreach (var item in _mapNavigationList)
            {
                item.Node.ResetAllRevelations(doSave);
            }

            GameHook.Instance.LoadScene(SceneName, GameHook.LoadType.Reload);
        }

        private void OnPrimaryUserStateChanged(PrimaryUserStateChangedEvent e)
        {
            if (e.User != null)
            {
            }
        }

        private void OnUserSignInCanceled(UserSignInCanceled e)
        {
        }

        /// <summary>
        /// Ignored until setup has finished, because the nodes and cursor may not be placed yet.
        /// Otherwise it recomputes what is unlocked and queues the revelation sequence behind any
        /// sequence that is running.
        /// </summary>
        private void OnEntitlementsChanged()
        {
            if (!_isInitialized)
            {
                return;
            }

            UpdateMapUnlockStatuses();

            StartCoroutine(PlayEntitlementsChangedSequence());
        }

        /// <summary>
        /// After a wipe the record manager is flagged and the last hub is cleared, so the next
        /// setup treats the profile as a new game. Unlock states and revelations are then reset,
        /// which also asks for a scene reload, and setup is run again.
        /// </summary>
        private void OnSaveDeleted(SaveDeleted e)
        {
            if (!_isInitialized)
            {
                return;
            }

            SuperLuckyRecordManager.Instance.SaveFileJustWiped = true;

            SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.SetValue(string.Empty);

            UpdateMapUnlockStatuses();

            ResetAllMapRevelations();

            Initialize();
        }

        /// <summary>
        /// Only chapter nodes change the shamrock text; other node types leave the display showing
        /// what it showed before.
        /// </summary>
        private void UpdateUiShamrockDisplay(MapNodePathsTuple tuple)
        {
            if (tuple == null)
            {
                DebugPlayful.LogError("UiHubTable::UpdateUiShamrockDisplay: null tuple!");
                return;
            }

            var mapChapterNode = tuple.Node as MapChapterNode;
            if (mapChapterNode != null &&
                UiShamrockDisplay.Instance != null)
            {
                UiShamrockDisplay.Instance.UpdateTextForChapter(mapChapterNode.ChapterName);
            }
        }

        private void TraverseToMapNode(MapPathContainer pathContainer)
        {
            if (pathContainer == null)
            {
                DebugPlayful.LogError("UiHubTable::TraverseToMapNode: null path container!");
                return;
            }

            if (pathContainer.Path == null)
            {
                DebugPlayful.LogError("UiHubTable::TraverseToMapNode: PathContainer's path is null!");
                return;
            }

            // Need to determine what direction we should traverse to get to the new node.
            // The PathContainers only match up directionally for _currNodePathsTuple and do not guarantee
            // that the containers will use the new node. The MapPath logic will need a redesign to guarantee
            // correct animation / anim-locator-transform direction.
            MapNode destNode = pathContainer.AnimateInReverse ? pathContainer.Path.NodeA : pathContainer.Path.NodeB;

            // The destination becomes the new current node before the cursor starts moving. If the
            // destination has no list entry, the method logs and returns with _currNodePathsTuple
            // left null.
            _currNodePathsTuple = _mapNavigationList.Find(item => item.Node == destNode);
            if (_currNodePathsTuple == null ||
                _currNodePathsTuple.Node == null ||
                _currNodePathsTuple.PathContainers == null)
            {
                DebugPlayful.LogError("UiHubTable::TraverseToMapNode: new _currNodePathsTuple is either null or has invalid data!");
                return;
            }

            var pathToTraverse = pathContainer.Path;
            // The cursor runs the path forward or in reverse to match destNode. When it arrives it
            // calls CursorReachedDestCallback, which queues the revelation check.
            _mapCursor.SetPathAndStartMoving(pathToTraverse, pathContainer.AnimateInReverse, CursorReachedDestCallback, destNode.VisitationBlackboardKey);

            ChangeVirtualCamera(_currNodePathsTuple.Node.VirtualCamera);
            UpdateUiShamrockDisplay(_currNodePathsTuple);
        }

        /// <summary>
        /// Returns the first container whose direction matches and whose path is unlocked, or null.
        /// A locked path therefore blocks that direction even if another container points the same
        /// way.
        /// </summary>
        private MapPathContainer FindMapPathCointainer(NavDirection navDir, MapNodePathsTuple tuple)
        {
            if (tuple == null || tuple.PathContainers == null)
            {
                return null;
            }

            return tuple.PathContainers.Find(item => item.NavDirection == navDir && item.Path.IsUnlocked);
        }

        /// <summary>
        /// Uses the first path container as the reference: a reversed path rests the cursor at the
        /// path's end, any other at its start. With no usable path it falls back to the node's
        /// transform, or to the origin when the node is missing.
        /// </summary>
        private Vector3 GetCursorRestingPosition(MapNodePathsTuple tuple)
        {
            if (tuple == null ||
                tuple.PathContainers == null ||
                tuple.PathContainers.Count <= 0 ||
                tuple.PathContainers[0] == null ||
                tuple.PathContainers[0].Path == null)
            {
                return tuple != null && tuple.Node != null ? tuple.Node.transform.position : Vector3.zero;
            }

            var pathContainer = tuple.PathContainers[0];
            return pathContainer.AnimateInReverse ? pathContainer.Path.GetEndPosition() : pathContainer.Path.GetStartPosition();
        }

        private Vector3 GetNodePosition(MapNodePathsTuple tuple)
        {
            if (tuple == null ||
                tuple.Node == null)
            {
                return Vector3.zero;
            }

            return tuple.Node.OriginLocator.position;
        }

        /// <summary>
        /// Compares only chapter nodes against the scene name and returns the first match in list
        /// order; a null or empty name returns null at once.
        /// </summary>
        private MapNodePathsTuple FindMapNodePathTupleFromSceneName(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName))
            {
                return null;
            }

            MapChapterNode chapterNode = null;
            foreach (var item in _mapNavigationList)
            {
                chapterNode = item.Node as MapChapterNode;
                if (chapterNode != null &&
                    chapterNode.GetSceneName() == sceneName)
                {
                    return item;
                }
            }

            return null;
        }

        private void Update()
        {
            _cinemachineBrain.m_DefaultBlend.m_Time = _virtualCameraBlendTime;

            if (_isPlayingMutuallyExclusiveSequence)
            {
                return;
            }

            // States other than title and map, such as returning to the pause menu, take no input
            // here.
            switch (_state)
            {
                case TableState.ShowingTitle:
                {
                    HandleInputForShowingTitleState();
                    break;
                }
                case TableState.ShowingMap:
                {
                    HandleInputForShowingMapState();
                    break;
                }
            }
        }

        private void HandleInputForShowingTitleState()
        {
            if (!GlobalInputManager.HasFocus(this))
            {
                return;
            }
        }

        /// <summary>
        /// Only one input is handled per frame, in priority order: Menu, then Confirm, then
        /// navigation.
        /// </summary>
        private void HandleInputForShowingMapState()
        {
            if (!GlobalInputManager.HasFocus(this))
            {
                return;
            }

            MapPathContainer pathContainer = null;

            if (_actions.Menu.WasPressed)
            {
                // In the front end Menu goes back to the title; in pause-menu mode it starts
                // tearing down the additive scene.
                switch (_usageMode)
                {
                    case UsageMode.FrontEnd:
                    {
                        ChangeState(TableState.ShowingTitle);
                        break;
                    }
                    case UsageMode.PauseMenu:
                    {
                        ChangeState(TableState.ReturningToPauseMenu);
                        break;
                    }
                }
            }
            else if (_actions.Confirm.WasPressed)
            {
                bool isOnPauseMenuMode = false;
                switch (_usageMode)
                {
                    case UsageMode.PauseMenu:
                    {
                        isOnPauseMenuMode = true;
                        break;
                    }
                }

                // The node decides whether it can be entered. If it can, it calls UsedNodeCallback
                // with the scene to load, which starts the outro.
                if (_currNodePathsTuple.Node.UseNode(UsedNodeCallback, isOnPauseMenuMode))
                {
                }
            }
            else if (_actions.MapNavigate.WasPressed)
            { 
                var value = _actions.MapNavigate.Value;

                // The dominant axis picks the direction. For example, (0.3, -0.8) gives Down
                // because |y| > |x| and y < 0, and (0.5, 0.5) ties, so it falls to the x test and
                // gives Right. An exactly zero x gives Left.
                NavDirection dir = NavDirection.Up;
                if (Mathf.Abs(value.y) > Mathf.Abs(value.x))
                {
                    dir = value.y >= 0.0f ? NavDirection.Up : NavDirection.Down;
                }
                else
                {
                    dir = value.x <= 0.0f ? NavDirection.Left : NavDirection.Right;
                }

                pathContainer = FindMapPathCointainer(dir, _currNodePathsTuple);
                if (pathContainer != null)
                {
                    TraverseToMapNode(pathContainer);
                }
            }
        }

        /// <summary>
        /// Receives the scene chosen by the node and plays the cursor outro before that scene is
        /// loaded.
        /// </summary>
        private void UsedNodeCallback(string sceneName)
        {
            StartCoroutine(PlayMapOutroSequence(sceneName));
        }

        private void CursorReachedDestCallback()
        {
            StartCoroutine(CursorReachedCallbackInternal());
        }

        /// <summary>
        /// Waits behind any running sequence, then holds the lock while the revelations play, so
        /// that input and other sequences stay blocked until they finish.
        /// </summary>
        IEnumerator CursorReachedCallbackInternal()
        {
            while (_isPlayingMutuallyExclusiveSequence)
            {
                yield return null;
            }

            _isPlayingMutuallyExclusiveSequence = true;

            yield return StartCoroutine(PlayAllLatestRevelationsSequence());

            _isPlayingMutuallyExclusiveSequence = false;
        }

        /// <summary>
        /// Raised by both this screen's action set and the shared UI actions. Only a device binding
        /// counts as gamepad; keyboard or mouse bindings set it false. The action bar then redraws
        /// its prompts for the new device.
        /// </summary>
        private void InputTypeChanged(BindingSourceType type)
        {
            _wasGamepadLastDeviceUsed = type == BindingSourceType.DeviceBindingSource;

            _actionBar.RefreshActions(_wasGamepadLastDeviceUsed);
        }

        /// <summary>
        /// Public way into the map state; it is ignored, with an error logged, until setup has
        /// finished.
        /// </summary>
        public void FocusOnMap()
        {
            if (!_isInitialized)
            {
                DebugPlayful.LogError("UiHubTable::FocusOnMap: UiHubTable is not iniitialized");
                return;
            }

            ChangeState(TableState.ShowingMap);
        }

        enum NavDirection
        {
            Up,
            Down,
            Left,
            Right,
        }

        enum TableState
        {
            Invalid,
            ShowingTitle,
            ShowingMapExitOutOfNodeSequence,
            ShowingMap,
            LoadingIntoLevel,
            ReturningToPauseMenu,
        }

        /// <summary>
        /// Serialized edge from the owning node. AnimateInReverse decides both the destination,
        /// NodeA when true and NodeB when false, and which path end the cursor rests at.
        /// </summary>
        [Serializable]
        class MapPathContainer
        {
            public MapPathContainer()
            { }

            public NavDirection NavDirection { get { return _navDirection; } }
            public MapPath Path { get { return _path; } }
            public bool AnimateInReverse { get { return _animateInReverse; } }

            [SerializeField] private NavDirection _navDirection;
            [SerializeField] private MapPath _path;
            [SerializeField] private bool _animateInReverse;
        }

        /// <summary>
        /// Serialized pairing of one map node with the paths that leave it in each direction.
        /// </summary>
        [Serializable]
        class MapNodePathsTuple
        {
            public MapNodePathsTuple()
            { }

            public MapNode Node { get { return _node; } }
            public List<MapPathContainer> PathContainers { get { return _paths; } }

            [SerializeField] private MapNode _node;
            [SerializeField] private List<MapPathContainer> _paths;
        }

        /// <summary>
        /// Switching to the state already held does nothing. Otherwise the switch moves input focus
        /// between this table and the title button list, toggles the matching canvases and HUD, and
        /// picks the camera. The action bar is rebuilt from the new action state before _state is
        /// written.
        /// </summary>
        private void ChangeState(TableState newState)
        {
            if (_state == newState)
            {
                return;
            }

            switch (newState)
            {
                case TableState.ShowingTitle:
                {
                    // Focus moves from the table to the title list, so HasFocus(this) fails and
                    // map input stops.
                    GlobalInputManager.RemoveListener(this);

                    GlobalInputManager.AddListener(_titleButtonList);
                    _titleButtonList.gameObject.SetActive(true);

                    _actionBar.gameObject.SetActive(true);
                    _actions.ChangeState(Actions.ActionState.Title);

                    ChangeVirtualCamera(_titleNode.VirtualCamera);

                    _titleCanvasObjectContainer.SetActive(true);
                    _mapCanvasObjectContainer.SetActive(false);
                    _hud.SetActive(false);

                    if (!string.IsNullOrEmpty(_sfxStateTransition))
                    {
                        PlayfulAudio.PostEvent(_sfxStateTransition);
                    }

                    _actions.ChangeState(Actions.ActionState.Title);
                    break;
                }
                case TableState.ShowingMap:
                {
                    GlobalInputManager.RemoveListener(_titleButtonList);

                    GlobalInputManager.AddListener(this);
                    _titleButtonList.gameObject.SetActive(false);

                    _actionBar.gameObject.SetActive(true);
                    _actions.ChangeState(Actions.ActionState.Map);

                    // A new game whose cursor intro has not played yet stays on the book camera,
                    // because the intro starts from the book.
                    if (_isNewGame && !_mapCursor.HasPlayedIntroSequence)
                    {
                        ChangeVirtualCamera(_bookNode.VirtualCamera);
                    }
                    else
                    {
                        ChangeVirtualCamera(_currNodePathsTuple.Node.VirtualCamera);
                    }

                    _titleCanvasObjectContainer.SetActive(false);
                    _mapCanvasObjectContainer.SetActive(true);
                    _hud.SetActive(true);

                    if (!string.IsNullOrEmpty(_sfxStateTransition))
                    {
                        PlayfulAudio.PostEvent(_sfxStateTransition);
                    }

                    // The intro and revelations queue behind any sequence that is running.
                    StartCoroutine(PlayMapIntroSequence());
                    break;
                }
                case TableState.ReturningToPauseMenu:
                {
                    // Clearing the actions empties the action bar, and the unload runs through
                    // StaticCoroutine because this object's scene is removed partway through it.
                    _actions.ChangeState(Actions.ActionState.NoAction);

                    StaticCoroutine.Do(SelfDestructInPauseMenuMode());
                    break;
                }
                default:
                {
                    _actions.ChangeState(Actions.ActionState.NoAction);
                    break;
                }
            }

            _actionBar.SetActions(_actions.GetValidActions(), _wasGamepadLastDeviceUsed);
            _state = newState;
        }

        /// <summary>
        /// The cursor intro plays at most once per cursor: it waits one realtime second, then
        /// enters from the book for a new game or from the node otherwise, and lands on the first
        /// path's resting point. Revelations are checked each time.
        /// </summary>
        private IEnumerator PlayMapIntroSequence()
        {
            while (_isPlayingMutuallyExclusiveSequence)
            {
                yield return null;
            }

            _isPlayingMutuallyExclusiveSequence = true;

            if (!_mapCursor.HasPlayedIntroSequence)
            {
                yield return new WaitForSecondsRealtime(1.0f);

                var cursorRestingPos = GetCursorRestingPosition(_currNodePathsTuple);

                MapCursor.IntroStyle introStyle = _isNewGame ? MapCursor.IntroStyle.FromBook : MapCursor.IntroStyle.FromMapNode;

                yield return StartCoroutine(_mapCursor.PlayIntroSequence(cursorRestingPos, introStyle, _currNodePathsTuple.Node.VisitationBlackboardKey));

                ChangeVirtualCamera(_currNodePathsTuple.Node.VirtualCamera);
            }

            yield return StartCoroutine(PlayAllLatestRevelationsSequence());

            _isPlayingMutuallyExclusiveSequence = false;
        }

        /// <summary>
        /// Plays the cursor moving into the current node and waits half a realtime second. It then
        /// reloads into the chosen scene while still holding the lock, so no input is taken during
        /// the load.
        /// </summary>
        private IEnumerator PlayMapOutroSequence(string sceneName)
        {
            while (_isPlayingMutuallyExclusiveSequence)
            {
                yield return null;
            }

            _isPlayingMutuallyExclusiveSequence = true;

            var cursorRestingPos = GetCursorRestingPosition(_currNodePathsTuple);

            MapCursor.OutroStyle outroStyle = MapCursor.OutroStyle.IntoMapNode;

            yield return StartCoroutine(_mapCursor.PlayOutroSequence(cursorRestingPos, outroStyle));

            yield return new WaitForSecondsRealtime(0.5f);

            GameHook.Instance.LoadScene(sceneName, GameHook.LoadType.Reload);

            _isPlayingMutuallyExclusiveSequence = false;
        }

        /// <summary>
        /// Entitlement changes can unlock nodes at any time, so their revelations queue behind
        /// whatever sequence is running.
        /// </summary>
        private IEnumerator PlayEntitlementsChangedSequence()
        {
            while (_isPlayingMutuallyExclusiveSequence)
            {
                yield return null;
            }

            _isPlayingMutuallyExclusiveSequence = true;

            yield return StartCoroutine(PlayAllLatestRevelationsSequence());

            _isPlayingMutuallyExclusiveSequence = false;
        }

        /// <summary>
        /// A null camera is ignored and the current one stays live. Otherwise the old camera object
        /// is turned off and the new one on, and the brain blends between them over the default
        /// blend time.
        /// </summary>
        private void ChangeVirtualCamera(CinemachineVirtualCamera newVirtualCamera)
        {
            if (newVirtualCamera == null)
            {
                return;
            }

            if (_currVirtualCamera != null)
            {
                _currVirtualCamera.gameObject.SetActive(false);
            }

            _currVirtualCamera = newVirtualCamera;
            _currVirtualCamera.gameObject.SetActive(true);
        }

        #region Calls To/From UiShopDictionary

        /// <summary>
        /// Must run before SetupBeforePauseMenuModeLoad: it keeps only lights that are enabled, so
        /// lights that were already off are left off on restore. Fog and sun are cached only when
        /// an instance exists, so an earlier cache is kept when none exists.
        /// </summary>
        private static void CachePrevRenderSettings()
        {
            _prevActiveLights = UnityEngine.Object.FindObjectsOfType<Light>().Where(x => x.enabled).ToArray();
            _prevShadowQuality = QualitySettings.shadows;
            _prevShadowResolution = QualitySettings.shadowResolution;
            _prevPixelLightCount = QualitySettings.pixelLightCount;

            if (GlobalFogControl.Instance != null)
            {
                _prevFogControl = GlobalFogControl.Instance;
            }

            if (SunLight.Instance != null)
            {
                _prevSunLight = SunLight.Instance;
            }
        }

        /// <summary>
        /// Puts back the quality values cached before the pause-menu load. The fog and sun
        /// singletons are swapped back only in pause-menu mode, and SelfDestructInPauseMenuMode
        /// sets that mode just for this call.
        /// </summary>
        private static void ApplyCachedPrevRenderSettings()
        {
            QualitySettings.shadows = _prevShadowQuality;
            QualitySettings.shadowResolution = _prevShadowResolution;
            QualitySettings.pixelLightCount = _prevPixelLightCount;

            // Setting the caches to null here so we don't mistakenly
            // we have a prev cached.
            switch (_usageMode)
            { 
                case UsageMode.PauseMenu:
                {
                    if (GlobalFogControl.Instance != null)
                    {
                        GlobalFogControl.Instance.SwapInstance(_prevFogControl);
                        _prevFogControl = null;
                    }

                    if (SunLight.Instance != null)
                    {
                        SunLight.Instance.SwapInstance(_prevSunLight);
                        _prevSunLight = null;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Fixed hub quality values. In pause-menu mode the global fog and sun singletons are
        /// swapped to this scene's own, and only when both sides exist.
        /// </summary>
        private void ApplyOurRenderSettings()
        {
            QualitySettings.shadows = ShadowQuality.All;
            QualitySettings.shadowResolution = ShadowResolution.Low;
            QualitySettings.pixelLightCount = 4;

            switch (_usageMode)
            {
                case UsageMode.PauseMenu:
                {
                    if (GlobalFogControl.Instance != null && _fogControl != null)
                    {
                        GlobalFogControl.Instance.SwapInstance(_fogControl);
                    }

                    if (SunLight.Instance != null && _sunLight != null)
                    {
                        SunLight.Instance.SwapInstance(_sunLight);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Hides the gameplay scene's cached lights, fog, sun, main camera and pause screen, so
        /// that only the hub scene loaded on top is rendered.
        /// </summary>
        private static void SetupBeforePauseMenuModeLoad()
        {
            for (int i = 0; i < _prevActiveLights.Length; ++i)
            {
                if (_prevActiveLights[i] != null)
                {
                    _prevActiveLights[i].enabled = false;
                }
            }

            if (_prevFogControl != null)
            {
                _prevFogControl.gameObject.SetActive(false);
            }

            if (_prevSunLight != null)
            {
                _prevSunLight.gameObject.SetActive(false);
            }

            // The main camera is found by its unique tag. It is turned off so that only the hub
            // scene's camera renders.
            var mainCameraGameObject = UniqueTag.GetObject("MainCamera");
            mainCameraGameObject.SetActive(false);

            if (UIPauseScreen.Instance != null)
            {
                UIPauseScreen.Instance.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Adds a hide-HUD lock owned by this table and matches the hub's HUD camera to the
        /// gameplay HUD camera's pose, so the HUD lines up.
        /// </summary>
        private void SetupAfterPauseMenuModeLoad()
        {
            if (FlatscreenHUDCamera.Instance != null)
            {
                FlatscreenHUDCamera.Instance.AddHideHudLock(this);

                if (_hudCameraGameObject != null)
                {
                    _hudCameraGameObject.transform.position = FlatscreenHUDCamera.Instance.transform.position;
                    _hudCameraGameObject.transform.rotation = FlatscreenHUDCamera.Instance.transform.rotation;
                }
            }
        }

        /// <summary>
        /// Reverses SetupBeforePauseMenuModeLoad and releases the hide-HUD lock taken in
        /// SetupAfterPauseMenuModeLoad, using the same owner key.
        /// </summary>
        private void SetupBeforePauseMenuModeUnload()
        {
            for (int i = 0; i < _prevActiveLights.Length; ++i)
            {
                if (_prevActiveLights[i] != null)
                {
                    _prevActiveLights[i].enabled = true;
                }
            }

            if (_prevFogControl != null)
            {
                _prevFogControl.gameObject.SetActive(true);
            }

            if (_prevSunLight != null)
            {
                _prevSunLight.gameObject.SetActive(true);
            }

            if (UIPauseScreen.Instance != null)
            {
                UIPauseScreen.Instance.gameObject.SetActive(true);
            }

            var mainCameraGameObject = UniqueTag.GetObject("MainCamera");
            mainCameraGameObject.SetActive(true);

            if (FlatscreenHUDCamera.Instance != null)
            {
                FlatscreenHUDCamera.Instance.RemoveHideHudLock(this);
            }
        }

        /// <summary>
        /// The loading screen stays up for the whole swap. The mode and the cold-boot flag are set
        /// before the load so the new instance sees them when it initializes. The settings are
        /// cached and the gameplay scene hidden before the load, and the loop waits until the
        /// loaded scene's Awake publishes Instance.
        /// </summary>
        public static IEnumerator LoadInPauseMenuMode()
        {
            yield return UiLoadingScreen.Instance.Show();

            _usageMode = UsageMode.PauseMenu;
            _hasShownOnceAfterColdBoot = true;

            CachePrevRenderSettings();
            SetupBeforePauseMenuModeLoad();

            yield return StaticCoroutine.Do(Game.LoadAuxSceneAdditiveAsync(SceneName));

            while (UiHubTable.Instance == null)
            {
                yield return null;
            }

            UiHubTable.Instance.SetupAfterPauseMenuModeLoad();
            UiHubTable.Instance.ApplyOurRenderSettings();

            yield return UiLoadingScreen.Instance.Hide();
        }

        /// <summary>
        /// The lock is held while the loading screen appears, so the map takes no input. The
        /// gameplay objects are restored before the unload and the lock is released. After the
        /// unload the quality and fog/sun settings are restored. OnDestroy may have reset the mode
        /// to FrontEnd during the unload, so it is set to PauseMenu just for the restore and then
        /// back to FrontEnd.
        /// </summary>
        private static IEnumerator SelfDestructInPauseMenuMode()
        {
            UiHubTable.Instance._isPlayingMutuallyExclusiveSequence = true;

            yield return UiLoadingScreen.Instance.Show();

            if (UiHubTable.Instance == null)
            {
                DebugPlayful.LogError("UiHubTable::SelfDestructInPauseMenuMode - pre scene unload and the Instance is null");
            }

            UiHubTable.Instance.SetupBeforePauseMenuModeUnload();

            UiHubTable.Instance._isPlayingMutuallyExclusiveSequence = false;
            yield return StaticCoroutine.Do(Game.UnloadAuxSceneAsync(SceneName));

            _usageMode = UsageMode.PauseMenu;
            ApplyCachedPrevRenderSettings();
            _usageMode = UsageMode.FrontEnd;

            yield return UiLoadingScreen.Instance.Hide();
        }
        #endregion

        /// <summary>
        /// True when leaving this scene in any mode, or when entering it in pause-menu mode;
        /// entering it as the front end returns false.
        /// </summary>
        public static bool IsSceneThePauseMenuHubTable(UnityEngine.SceneManagement.Scene current, UnityEngine.SceneManagement.Scene next)
        {
            if (current.name == UiHubTable.SceneName)
            {
                return true;
            }
            else if (next.name == UiHubTable.SceneName && _usageMode == UiHubTable.UsageMode.PauseMenu)
            {
                return true;
            }

            return false;
        }
    }
}
