/*
 * Runs a scripted camera cutscene: DoSequence checks its start conditions, then locks the player,
 * fades out, optionally teleports the player, points the game camera at the first cinematic camera
 * and releases the fade. While it runs, Update moves through the CameraCut list on a timer or on a
 * progress-key press. With legacy dialogue, TextBubbleEvent drives the cuts instead, and each cut
 * goes through DoCameraCutSequence, which fades, copies camera settings and fires camera
 * animations. After the last cut, DoEndSequence gives the camera, field of view, blend, player
 * locks and position back. A static ExistenceLock tracks active cutscenes across all instances and
 * feeds HasActiveCutscene. Start must run first, because it creates the virtual cameras that later
 * cuts solo.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using JetBrains.Annotations;
using Playful.Events;
using Playful.SuperLucky.DialogueSystemV2;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Extensions;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Player;
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using Playful.SuperLucky.Camera.Cinemachine;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Ui;
using UnityEngine;
using UnityEngine.Serialization;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Utilities;

namespace Playful.SuperLucky.Sequences
{
	public class CutsceneSequence : PlayerControlOverride
	{
		/// <summary>
		/// DoSequence checks this together with _hasPlayed. _hasPlayed is set only after every
		/// start condition has passed, so an attempt that was turned away does not use up the
		/// single play.
		/// </summary>
		[SerializeField] private bool _playOnce = true;
		[Header("General")] [SerializeField] private bool _playOnStart;
		[SerializeField] private bool _playOnEnable;
		[SerializeField] private bool _noCutsceneIfDead;
		[SerializeField] [Tooltip("If true, waits for the player to land before starting cutscene.")]
		private bool _waitForGrounded;
		/// <summary>
		/// Hidden in the inspector. DoSequence waits this many seconds, when it is above zero,
		/// before the grounded wait and before the start conditions are checked.
		/// </summary>
		[SerializeField] [HideInInspector]
		private float _delayStart;
		private bool _hasPlayed;

		/// <summary>
		/// Scene defined list of cameras to activate. <see cref="CameraCut.VirtualCamera"/>
		/// </summary>
		[SerializeField] List<CameraCut> _cinematicCamerasToCopy;
		/// <summary>
		/// One step of the cutscene. Start fills VirtualCamera from CinematicCameraToCopy, so the
		/// list holds plain scene Cameras.
		/// </summary>
		[System.Serializable]
		public class CameraCut
		{
			/// <summary>
			/// The camera property isn't entered in the editor, but searched until a VirtualCamera is found.
			/// <see cref="CutsceneSequence.Start"/>
			/// </summary>
			[CanBeNull] public CinemachineVirtualCamera VirtualCamera { get; set; } = null;
			/// <summary>
			/// A value of -1f means the camera will not cut to the next camera position. A value of 0-x will cut as soon
			/// as input is received/dialogue ends.
			/// </summary>
			[FormerlySerializedAs("NoDialogueTimer")] public float CameraCutDuration;
			/// <summary>
			/// The camera this position will become if and when the camera cut happens.
			/// </summary>
			public UnityEngine.Camera CinematicCameraToCopy;
			/// <summary>
			/// What dialogue this camera cut is attached to. For single cutscenes this will always be 0. For looping
			/// cutscenes it will increment.
			/// </summary>
			public int DialogueIndex;
			/// <summary>
			/// Appropriate for single use cutscenes. Many camera cuts can be set up that will change in sequence, but will
			/// only do so when the player provides input.
			/// </summary>
			public bool RequireInputToFinish;
			/// <summary>
			/// The trigger to call an animation.
			/// </summary>
			[CanBeNull]
			public string AnimatorTrigger = "CameraCut";
		}
		/// <summary>
		/// DoSequence registers this component with GlobalInputManager only when this is set and
		/// the cutscene has no dialogue. Update waits for the progress key only under that same
		/// pairing.
		/// </summary>
		[Tooltip("Required for the RequiresInputToFinish field to function on camera configs.")] [SerializeField] private  bool _takesInputFocusOnCutsceneBegin;
		[Tooltip("The cutscene should display a text bubble with dialogue")] [SerializeField] private  bool _cutsceneHasDialogue = true;
		[Tooltip("The NpcSpeaker to handle events previously handled by TextBubble")] public NpcSpeaker NpcSpeaker;
		
		/// <summary>
		/// Index of the cut being shown. It can reach one past the end, and Update treats that as
		/// having no config. DoEndSequence resets it to 0.
		/// </summary>
		private int _currentCinematicCameraIndex;
		/// <summary>
		/// Counts cut requests in DoCameraCutSequence and is compared against
		/// CameraCut.DialogueIndex. DoEndSequence resets it to 0.
		/// </summary>
		private int _currentTextBubbleIndex;
		/// <summary>
		/// The camera most recently copied by CopyCameraSettings. CalculateSmoothCameraExit uses it
		/// to test whether the player is visible.
		/// </summary>
		[CanBeNull] private UnityEngine.Camera _currentCinematicCamera = null;
		[SerializeField] private bool _onlyFadeOutForCutToFirstCamera;

		/// <summary>
		/// True only when dialogue is enabled and NpcSpeaker is set to the legacy cutscene type.
		/// Update reads this every frame during a cutscene, so a misconfigured speaker logs its
		/// error on every read.
		/// </summary>
		private bool _hasLegacyCutsceneDialogue
		{
			get
			{
				if (!_cutsceneHasDialogue)
				{
					return false;
				}
				if (NpcSpeaker == null)
				{
					DebugPlayful.LogErrorFormat("No NpcSpeaker set on legacy dialogue cutscene with parent {0}", transform.parent != null ? transform.parent.gameObject.name : "NO PARENT");
					return false;
				}
				if (NpcSpeaker.Type != NpcSpeaker.DialogueType.LegacyCutscene)
				{
					DebugPlayful.LogErrorFormat("NpcSpeaker with parent {0} is not a legacy cutscene type, and legacy cutscene is attempting to trigger it", transform.parent != null ? transform.parent.gameObject.name : "NO PARENT");
					return false;
				}
				return true;
			}
		}
		/// <summary>
		/// Used only when _teleportPlayer is set and _teleportPlayerTransform exists. Otherwise
		/// DoEndSequence calls ResetForward on the player instead.
		/// </summary>
		[SerializeField] [Tooltip("True = Return the player to the position they were at before the cutscene started. False = Leave the player at the position they were teleported to during the cutscene.")]
		private bool _returnPlayerToPreTeleportPosition;
		[SerializeField] [Tooltip("The transform that the cutscene teleports the player during the fadeout")]
		private Transform _teleportPlayerTransform;
		
	

		[SerializeField][Tooltip("True - the player controller state will be reset to Default when the cutscene is started")]
		private bool _resetPlayerControllerToDefaultState;
		
		[SerializeField] private bool _setHintPitchToOriginalPitch;
		[Header("Start / Stop")] [Tooltip("All requirements need to be met for the cutscene to start")]
		[SerializeField] private List<GameProgressRequirement> _gameProgressRequirementsToStartCutscene = new List<GameProgressRequirement>();
		[SerializeField] [Tooltip("The cutscene starts when the player touches the trigger box")]
		private bool _startCutsceneOnPlayerEnter = true;

		[SerializeField] [Tooltip("If false, will ignore any triggers to start the cutscene, if the cutscene is currently playing.")]
		private bool _allowSimultaneousCutscenes = true;

		/// <summary>
		/// Outside _playOnStart, DoSequence gives up when the level has been loaded for less than
		/// this many seconds.
		/// </summary>
		[SerializeField] [HideInInspector]
		private float _minTimeStartedBeforePlaying = 5f;

		/// <summary>
		/// DoSequence sends this hint to the free-look modifier. DoEndSequence writes the saved
		/// pitch into it when _setHintPitchToOriginalPitch is set.
		/// </summary>
		[SerializeField] private CameraHint _cameraHintAfterCutscene = null;
		private float _originalCinemachineCameraPitch;
		
		[SerializeField] [Tooltip("The cutscene teleports the player during the fadeout")]
		private bool _teleportPlayer = true;
		private Vector3 _preTeleportPosition;
		private Quaternion _preTeleportRotation;

		[Header("Player Options")]
		[SerializeField] private bool _disablePlayerVisualsInCutscene = true;
		[SerializeField][Tooltip("True - disables the silhouette that draws when Lucky's  behind objects")]
		private bool _disableDrawBehind;

		[Header("Audio Mix State Events")]
		[SerializeField][Tooltip("Audio event name triggered on start of cutscene")]
		private string _cutsceneStartAudioEvent = "CutsceneEnter";

		[SerializeField][Tooltip("Audio event name triggered on end of cutscene")]
		private string _cutsceneEndAudioEvent = "CutsceneExit";

		[SerializeField][Tooltip("The trigger which is received to start the cutscene")] [EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
		private string _startSequenceListener;

		[SerializeField][Tooltip("The trigger which  is received to end the cutscene")] [EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
		private string _endSequencerListener;

		[SerializeField][Tooltip("The trigger which is sent when the cutscene has started")] [EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
		private string _sequenceStartedSender;

		[SerializeField][Tooltip("The trigger which is sent when the cutscene has ended")] [EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
		private string _sequenceEndedSender;

		/// <summary>
		/// Used as a squared comparison against the distance from the player to
		/// _teleportPlayerTransform. A value of 0 or less turns the range check off.
		/// </summary>
		[Header("Shared Trigger")]
		[SerializeField] [Tooltip("If trigger range > 0, the player must be in range when the cutscene starts")]
		private float _triggerRange = -1f;

		[FormerlySerializedAs("_cameraFadeOutTime")] [Tooltip("Any value >0f will cause each camera cut to fade in the sequence but the actual time value is ignored due to GlobalFadeController. Should you use Timeline instead of this script?")]
		[SerializeField] private float _deprecatedCameraFadeOutTime = 0.5f;
		[SerializeField] private bool _doesEndFadeIn = true;

		/// <summary>
		/// Set to Time.time when the sequence starts and on every DoCameraCut. Update measures each
		/// cut's CameraCutDuration from it.
		/// </summary>
		private float _lastTimeCameraCut = -10f;
		/// <summary>
		/// Chosen by CalculateSmoothCameraExit at the start of DoEndSequence. It decides between a
		/// fade with a hard cut and a Cinemachine ease.
		/// </summary>
		private bool _useSmoothCameraExit;
		[SerializeField] private bool _forceSmoothCameraExit;
		[SerializeField] private bool _forceHardCutCameraExit;
		/// <summary>
		/// Length in seconds of the EaseInOut blend that DoEndSequence sets on the Cinemachine
		/// brain for a smooth exit.
		/// </summary>
		private const float _smoothExitTransitionTime = 0.7f;
		/// <summary>
		/// If the last cinematic camera is within this many world units of the player, the exit is
		/// smooth even when the player is off screen.
		/// </summary>
		private float _maxDistanceToDoOffScreenSmoothExit = 10f;

		[SerializeField]
		private bool _recordTimeline;

		/// <summary>
		/// Stamped with Time.time at the end of each DoEndSequence.
		/// </summary>
		public static float LastCutsceneEndTime;
		/// <summary>
		/// Copied from the instance's _allowPlayerControllerFadeIn when a cutscene starts, and set
		/// back to false when it ends.
		/// </summary>
		public static bool AllowPlayerControllerFadeIn = false;
		public static bool AllowPlayerTeleport = true;
		[SerializeField] private bool _allowPlayerControllerFadeIn;

		[SerializeField] private bool _hackForceCameraWaveOnEnd;
		/// <summary>
		/// True from the point where DoSequence passes its checks until DoEndSequence finishes.
		/// Update does nothing while it is false.
		/// </summary>
		private bool _inProgress;
		/// <summary>
		/// Set by DoEndSequence. It stops Update from starting another end, and it stops
		/// CopyCameraSettings from moving the camera during the exit.
		/// </summary>
		private bool _isEnding = false;

		/// <summary>
		/// Zero means there is nothing to restore. DoEndSequence clears it after restoring the
		/// field of view, so the restore happens once.
		/// </summary>
		private float _prevFoV;
		private Vector3 _originalCamLocalPos;
		private Quaternion _originalCamLocalRot;
		/// <summary>
		/// OnLockChanged skips the hub save when a cutscene starts within this many seconds after
		/// the previous one ended. For example, an end at 10.0 and a start at 10.5 give 0.5, which
		/// is not above 1, so no save happens.
		/// </summary>
		public const float CutsceneChainTime = 1f;
		public static float LastTimeNoCutscenes = -1f;
		public static bool HasActiveCutscene { get; private set; }
		/// <summary>
		/// Shared by all instances. Its callback gets a bool state, and OnLockChanged copies that
		/// state into HasActiveCutscene.
		/// </summary>
		private static ExistenceLock _cutsceneActiveLock = new ExistenceLock(OnLockChanged);
		public static void DebugActiveCutscenes() { _cutsceneActiveLock.DebugLocks(); }
		public static void AddActiveCutscene(UnityEngine.Object obj) { _cutsceneActiveLock.AddLock(obj); }
		/// <summary>
		/// Besides dropping the lock, this removes a MonoBehaviour owner from GlobalInputManager
		/// listeners. That undoes the AddListener call in DoSequence.
		/// </summary>
		public static void RemoveActiveCutscene(UnityEngine.Object obj)
		{
			_cutsceneActiveLock.RemoveLock(obj);
			MonoBehaviour monoObj = obj as MonoBehaviour;
			if (monoObj != null)
			{
				GlobalInputManager.RemoveListener(monoObj);
			}
		}
		public static bool HasActiveCutsceneOfName(string cutsceneName)
		{
			// Guards against the static not being set yet, and reports no active cutscene in that
			// case.
			if (_cutsceneActiveLock == null)
			{
				return false;
			}
			return _cutsceneActiveLock.HasLockWithName(cutsceneName);
		}
		public static bool HasActiveCutsceneWithPath(string cutscenePath)
		{
			if (_cutsceneActiveLock == null)
			{
				return false;
			}
			return _cutsceneActiveLock.HasLockWithPath(cutscenePath);
		}
		/// <summary>
		/// In the hub, a true state saves records unless dialogue is showing or the cutscene
		/// follows another within CutsceneChainTime. A false state only stamps LastTimeNoCutscenes,
		/// which the next true state compares against.
		/// </summary>
		private static void OnLockChanged(bool state)
		{
			if (GameConfiguration.IsInHub && state && !DialogueManager.Instance.DialogueShown && Time.time-LastTimeNoCutscenes > CutsceneChainTime)
			{
				SuperLuckyRecordManager.Instance.Save();
			}
			else if (GameConfiguration.IsInHub && !state)
			{
				LastTimeNoCutscenes = Time.time;
			}
			CutsceneSequence.HasActiveCutscene = state;
		}

		public static bool DemoWrapperFinished { get; set; }

		public int GameProgressRequirementCount => _gameProgressRequirementsToStartCutscene.Count;
		/// <summary>
		/// Reads the list directly, so an index outside 0 to GameProgressRequirementCount - 1
		/// throws.
		/// </summary>
		public GameProgressRequirement GetProgressRequirement(int index) => _gameProgressRequirementsToStartCutscene[index];

		/// <summary>
		/// Returns the teleport target's forward and true. Without a target it returns world
		/// forward and false.
		/// </summary>
		public bool GetTeleportForward(out Vector3 forward)
		{
			if (_teleportPlayerTransform != null)
			{
				forward = _teleportPlayerTransform.forward;
				return true;
			}
			forward = Vector3.forward;
            return false;
		}

		/// <summary>
		/// Turns off each scene Camera that a cut copies, so only the game camera renders. It
		/// reuses a CinemachineVirtualCamera on the same object, or adds one with a Perlin noise
		/// component. Only then are the listeners registered and the optional start run.
		/// </summary>
		private void Start()
		{
			_isEnding = false;
			// Allow the CinematicCameraToCopy property to be any Camera;
			for (int i = 0; i < _cinematicCamerasToCopy.Count; i++)
			{
				if (_cinematicCamerasToCopy[i] != null)
				{
					if (_cinematicCamerasToCopy[i].CinematicCameraToCopy != null)
					{
						_cinematicCamerasToCopy[i].CinematicCameraToCopy.enabled = false;
						_cinematicCamerasToCopy[i].VirtualCamera = _cinematicCamerasToCopy[i].CinematicCameraToCopy.gameObject.GetComponent<CinemachineVirtualCamera>();
						if (_cinematicCamerasToCopy[i].VirtualCamera == null)
						{
							_cinematicCamerasToCopy[i].VirtualCamera = _cinematicCamerasToCopy[i].CinematicCameraToCopy.gameObject.AddComponent<CinemachineVirtualCamera>();
							_cinematicCamerasToCopy[i].VirtualCamera.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
						}
					}
				}
			}
			
			// Shared-trigger listeners and the costume are set up before any play on start.
			Initialize();
			Events.RegisterEventHandler<TextBubbleEvent>(OnTextBubbleEvent);
			if (this._playOnStart)
			{
				StartCoroutine(DoSequence());
			}
		}
		/// <summary>
		/// This runs on every enable, so a re-enabled object tries to play again. The _playOnce and
		/// _hasPlayed check in DoSequence stops repeats.
		/// </summary>
		private void OnEnable()
		{
			if (_playOnEnable)
			{
				StartCoroutine(DoSequence());
			}
		}

		private void Update()
		{
			if (!_inProgress)
			{
				return;
			}
			// Disabling the object triggers OnDisable, which drops the fade, the active-cutscene
			// lock and the player locks.
			if (PlayerController.IsPlayerDeadForReals())
			{
				gameObject.SetActive(false);
			}
			// With 3 cuts, indexes 0 and 1 have another cut. Index 2 has only the last cut. Index
			// 3 has neither, so camConfig is null.
			bool hasAnotherCut = _currentCinematicCameraIndex < _cinematicCamerasToCopy.Count - 1;
			bool hasLastCut = _currentCinematicCameraIndex <= _cinematicCamerasToCopy.Count - 1;
			CameraCut camConfig = hasLastCut ? _cinematicCamerasToCopy[_currentCinematicCameraIndex] : null;
			// A null config counts as elapsed. For example, a duration of 3 with the last cut at
			// 10.0 elapses once Time.time passes 13.0.
			bool hasTimerElapsed = camConfig == null || Time.time > _lastTimeCameraCut + camConfig.CameraCutDuration;
			bool hasInputLockElapsed = false;
			// The progress key is needed only when the cut asks for input, input focus was taken,
			// and there is no dialogue. In every other case the input condition counts as already
			// met.
			if (camConfig != null && camConfig.RequireInputToFinish && _takesInputFocusOnCutsceneBegin && !_cutsceneHasDialogue)
			{
				if (GlobalInputManager.HasFocus(this) && GlobalInputManager.WasProgressKeyPressed)
				{
					hasInputLockElapsed = true;
				}
			}
			else
			{
				hasInputLockElapsed = true;
			}
			
			// With legacy dialogue, cuts come from TextBubbleEvent instead. A negative
			// CameraCutDuration never advances on its own.
			if (!_hasLegacyCutsceneDialogue && hasTimerElapsed && camConfig != null && camConfig.CameraCutDuration >= 0f && hasInputLockElapsed)
			{
				DoCameraCut();
			}
			else if (_shouldUpdateCameraSettings)
			{
				CopyCameraSettings();
			}
			// Ending starts only on the last cut or after it. A negative duration on the last cut
			// makes hasTimerElapsed true at once, so without legacy dialogue the end starts on
			// that frame. _isEnding keeps the end coroutine from starting again on later frames.
			if (!hasAnotherCut)
			{
				if (camConfig == null || (!_hasLegacyCutsceneDialogue && hasTimerElapsed))
				{
					if (!_isEnding)
					{
						if (camConfig == null || !camConfig.RequireInputToFinish || hasInputLockElapsed)
						{
							StartCoroutine(DoEndSequence());
						}
					}
				}
			}
		}

		private void OnDisable()
		{
			// Every lock this component may hold is released here, so disabling the object
			// mid-cutscene does not leave the fade, the player locks or the active-cutscene flag
			// stuck.
			GlobalFadeController.ReleaseFadeOutFireAndForget(this);
			RemoveActiveCutscene(this);
			if (PlayerController.Instance != null)
			{
				PlayerController.Instance.RemovePositionLock(this);
				PlayerController.Instance.RemoveInputLock(this);
			}

			// Only the named object in the named level drops its HUD hide lock here.
			var shouldCheckHud = GameScenesInterface.InternalLevelName == "GI_SunburnMaze_01";
			if (shouldCheckHud && gameObject.name == "SheriffWormalCutsceneSequence" && FlatscreenHUDCamera.Instance != null)
			{
				var hud = FlatscreenHUDCamera.Instance;
				hud.RemoveHideHudLock(this);
			}
		}

		/// <summary>
		/// An empty trigger name leaves that listener unregistered.
		/// </summary>
		private void Initialize()
		{
			if (!string.IsNullOrEmpty(_startSequenceListener))
			{
				SharedTrigger.Listen(this, StartSequenceTriggerListener, _startSequenceListener);
            }

            if (!string.IsNullOrEmpty(_endSequencerListener))
			{
                SharedTrigger.Listen(this, EndSequenceTriggerListener, _endSequencerListener);
            }
            PlayerCostumeSwapper.AutoApply(gameObject);
        }

        /// <summary>
        /// An empty name is ignored. Otherwise the stored start trigger name is replaced and
        /// listened for.
        /// </summary>
        public void AddStartSequenceListener(string newListener)
        {
            if (string.IsNullOrEmpty(newListener))
            {
                return;
            }
			_startSequenceListener = newListener;
            SharedTrigger.Listen(this, StartSequenceTriggerListener, _startSequenceListener);

        }

		public string GetStartSharedTrigger()
		{
			return _startSequenceListener;
		}

		public string GetEndSharedTrigger()
		{
			return _endSequencerListener;
		}

		private void OnTriggerEnter(Collider col)
		{
			if (!_startCutsceneOnPlayerEnter)
			{
				return;
			}
			// Only the player's collider starts the cutscene, and only while none is running on
			// this component.
			if (col.IsPlayerCollider() && !_inProgress)
			{
				StartSequenceTriggerListener();
			}
		}

		/// <summary>
		/// Each completed single dialogue line asks for one cut. DoCameraCutSequence then decides
		/// from DialogueIndex whether the camera actually changes.
		/// </summary>
		void OnTextBubbleEvent(TextBubbleEvent e)
		{
			// When playing from textbubbles, TextBubble will initiate camera cuts
			if (e.IsSingleDialogueCompleted)
			{
				//this could interfere with the IsLastCameraCut logic that happens below
				DoCameraCut();
			}
		}


		/// <summary>
		/// Call to move to the next cut of your cinemachine camera setup.
		/// </summary>
		public void DoCameraCut()
		{
			// The timer resets before the coroutine starts, so Update's duration check counts from
			// the request and not from the end of the fade.
			_lastTimeCameraCut = Time.time;
			StartCoroutine(DoCameraCutSequence());
		}
		
		/// <summary>
		/// This does nothing once ending has begun, or when the index is past the list. Under
		/// Cinemachine it solos the cut's virtual camera with the copied field of view. Otherwise
		/// it moves the CameraManager transform to the cinematic camera's pose.
		/// </summary>
		private void CopyCameraSettings()
		{
			if (!_isEnding)
			{
				CameraManager manager = CameraManager.Instance;
				UnityEngine.Camera camera = manager.GetCameraComponent();
				manager.CameraEnabled = false;
				manager.GetFlatScreenCamera().RemoveAllInputRotation(true);
				if (_cinematicCamerasToCopy != null && _currentCinematicCameraIndex < _cinematicCamerasToCopy.Count)
				{
					if (manager.IsCinemachineActive)
					{
						CameraManager.Instance.FreeLookCameraModifier.ResetPositionOnSpline();

						_currentCinematicCamera = _cinematicCamerasToCopy[_currentCinematicCameraIndex].CinematicCameraToCopy;
						CinemachineVirtualCamera virtualCam = _cinematicCamerasToCopy[_currentCinematicCameraIndex].VirtualCamera;
						if (_currentCinematicCamera != null && manager.GetFlatScreenCamera() != null)
						{
							virtualCam.m_Lens.FieldOfView = _currentCinematicCamera.fieldOfView;
							CinemachineBrain.SoloCamera = virtualCam;
						}
					}
					else
					{
						_currentCinematicCamera = _cinematicCamerasToCopy[_currentCinematicCameraIndex].CinematicCameraToCopy;
						if (_currentCinematicCamera != null && manager.GetFlatScreenCamera() != null)
						{
							camera.fieldOfView = _currentCinematicCamera.fieldOfView;
							manager.transform.rotation = _currentCinematicCamera.transform.rotation;
							manager.transform.position = _currentCinematicCamera.transform.position;
						}
					}
				}
			}
		}

		/// <summary>
		/// Use your cine text bubble to append to this nPC speaker for dialogue.
		/// </summary>
		private IEnumerator DoDialogue()
		{
			// Waits frame by frame until the speaker has the legacy cutscene interface, then
			// starts the dialogue with this component as the caller.
			NpcSpeakerLegacyCutsceneInterface cutsceneInterface = NpcSpeaker.GetComponent<NpcSpeakerLegacyCutsceneInterface>();
			while (cutsceneInterface == null)
			{
				yield return null;
				cutsceneInterface = NpcSpeaker.GetComponent<NpcSpeakerLegacyCutsceneInterface>();
			}
			cutsceneInterface.StartDialogue(this);
		}

		/// <summary>
		/// Without legacy dialogue, any remaining cut is taken. With legacy dialogue, the current
		/// cut's DialogueIndex must equal the request counter. For example, with DialogueIndex
		/// values 0, 1, 1 at index 0, the first request (counter 0) cuts, because cut 0 has index
		/// 0.
		/// </summary>
		private IEnumerator DoCameraCutSequence()
		{
			//we have another cut, which means we will always cut
			bool hasAnotherCut = _cinematicCamerasToCopy.Count > _currentCinematicCameraIndex + 1;
			//If we have another cut AND we have another one AND the index of that one is for this texbubble index?
			//will cut
			bool shouldCut = !_hasLegacyCutsceneDialogue || (_cinematicCamerasToCopy.Count > _currentCinematicCameraIndex + 1 &&
			                                                 _cinematicCamerasToCopy[_currentCinematicCameraIndex].DialogueIndex == _currentTextBubbleIndex);
			// The counter rises on every request, including requests that do not move the camera.
			_currentTextBubbleIndex++;
				if (hasAnotherCut && shouldCut)
			{
				// Update stops reapplying the old camera while the fade is running and the index
				// changes.
				_shouldUpdateCameraSettings = false;
				_currentCinematicCameraIndex++;
				// The fade before a cut is skipped when the deprecated fade time is 0 or less, or
				// when only the first cut should fade.
				if (_cinematicCamerasToCopy[_currentCinematicCameraIndex] != null &&
                    _deprecatedCameraFadeOutTime > 0f && !_onlyFadeOutForCutToFirstCamera)
				{
						yield return GlobalFadeController.RequestFadeOut(this);
				}
				CopyCameraSettings();
				bool hasAnim = StartCameraAnimation();
				if (_hasLegacyCutsceneDialogue)
				{
					yield return DoDialogue();
				}
				// Without a camera animation, the legacy dialogue path aims the free look at the
				// new cinematic camera's rotation.
				if (_hasLegacyCutsceneDialogue && !hasAnim)
				{
					CameraManager.Instance.FreeLookCameraModifier.ResetPositionOnSpline();
					CameraManager.Instance.FreeLookCameraModifier.SendEvent(new LookAroundEvent(_cinematicCamerasToCopy[_currentCinematicCameraIndex].CinematicCameraToCopy.transform.rotation));
				}
				else
				{
					CameraManager.Instance.FreeLookCameraModifier.SendEvent(new LookAroundEvent(false));
				}
				_shouldUpdateCameraSettings = true;
				
				//You can pass a 0 _deprecatedCameraFadeOutTime so the camera cut is immedaite
				if (_deprecatedCameraFadeOutTime > 0f)
				{
					yield return GlobalFadeController.ReleaseFadeOut(this);
				}
			}
			else if (_hasLegacyCutsceneDialogue)
			{
				yield return this.DoDialogue();
			}
		}

		/// <summary>
		/// if cinematic camera has an animator and custom animation, trigger it.
		/// </summary>
		private bool StartCameraAnimation()
		{
			// Returns true only when the cut has a non-empty trigger and its camera has an
			// Animator. The default trigger is "CameraCut".
			var effectiveIndex = _currentCinematicCameraIndex;
			if (effectiveIndex < _cinematicCamerasToCopy.Count && !string.IsNullOrEmpty(_cinematicCamerasToCopy[effectiveIndex].AnimatorTrigger))
			{
				var animator = _cinematicCamerasToCopy[effectiveIndex].CinematicCameraToCopy.GetComponent<Animator>();
				if (animator != null)
				{
					animator.SetTrigger(_cinematicCamerasToCopy[effectiveIndex].AnimatorTrigger);
					return true;
				}
			}
			return false;
		}

		private bool _shouldUpdateCameraSettings = false;

		/// <summary>
		/// A throwaway GameObject owns this fade request, so it is tracked apart from the fade this
		/// component holds under its own key. The fade is held for half a second, and the object is
		/// destroyed afterwards.
		/// </summary>
		private IEnumerator HackFadeCameraForBurrowChallenge()
		{
			var go = new GameObject();
			yield return GlobalFadeController.RequestFadeOut(go);
			yield return new WaitForSeconds(0.5f);
			yield return GlobalFadeController.ReleaseFadeOut(go);
			Object.Destroy(go);
		}
		


		public bool LegacyFaceInteractForward;
		private IEnumerator DoSequence()
		{
			// Applies only to the intro case: exactly one cut whose camera name contains the given
			// text.
			if (Game.IsSceneForIntroCutsceneHack && _cinematicCamerasToCopy != null && _cinematicCamerasToCopy.Count == 1 && _cinematicCamerasToCopy[0] != null && _cinematicCamerasToCopy[0].CinematicCameraToCopy.name.ToLowerInvariant().Contains("introcamera_underpressure"))
			{
				StaticCoroutine.Do(HackFadeCameraForBurrowChallenge());
			}
			if (GameConfiguration.Instance.IsDemo)
			{
				yield return new WaitUntil(() => DemoWrapperFinished);
			}
			// A dead player means no cutscene, and the object is disabled.
			if (PlayerController.IsPlayerDeadForReals())
			{
				gameObject.SetActive(false);
				yield break;
			}
			_isEnding = false;
			_shouldUpdateCameraSettings = false;
			if (_delayStart > 0f)
			{
				yield return new WaitForSeconds(_delayStart);
			}
			// Waits while the player is airborne or burrowing. It stops waiting if the player dies
			// or there is no player.
			if (this._waitForGrounded)
			{
				while (PlayerController.Instance != null && (PlayerController.Instance.MoveState != PlayerMoveState.Grounded || PlayerController.Instance.IsBurrowing) &&
				       !PlayerController.Instance.IsDead)
				{
					yield return null;
				}
			}

			//check if player is in range of the cutscene
			bool isInRange = _triggerRange <= 0f || Vector3.SqrMagnitude(PlayerController.Instance.transform.position - _teleportPlayerTransform.position) <= _triggerRange * _triggerRange;
            // Range compares squared values, so a range of 4 accepts distances up to 4 (16
            // squared). Outside _playOnStart, a trigger 3 seconds after load is refused while
            // _minTimeStartedBeforePlaying is 5.
            bool justStartedLevel = !_playOnStart && Time.timeSinceLevelLoad < _minTimeStartedBeforePlaying;
            // Every refusal returns before any lock is taken, so there is nothing to undo.
            if ((_noCutsceneIfDead && PlayerController.Instance.ControllerState == PlayerControllerState.Dead) || justStartedLevel
			  || !isInRange || (_playOnce && _hasPlayed) || !GameProgressRequirement.AreAllPrerequisitesComplete(_gameProgressRequirementsToStartCutscene))
			{
				yield break;
			}

			// From here on, DoEndSequence or OnDisable undoes each lock that is taken.
			if (_disableDrawBehind)
			{
				PlayerController.Instance.VisualController.DrawBehindDisabler.AddLock(this);
			}
			// The active-cutscene lock is taken before waiting for the scene. If the player dies
			// during the wait, disabling the object releases it through OnDisable.
			AddActiveCutscene(this);
			AllowPlayerControllerFadeIn = _allowPlayerControllerFadeIn;
			
			while (GameConfiguration.Instance == null || !GameConfiguration.Instance.IsSceneActiveAndReady)
			{
                yield return null;
            }
			if (PlayerController.IsPlayerDeadForReals())
			{
				gameObject.SetActive(false);
				yield break;
			}
			if (_resetPlayerControllerToDefaultState && PlayerController.Instance != null)
			{
				PlayerController.Instance.SetDesiredControllerState(PlayerControllerState.Default);
			}

			// From this point, Update drives cuts and the end.
			_inProgress = true;
			if (_takesInputFocusOnCutsceneBegin && !_cutsceneHasDialogue)
			{
				GlobalInputManager.AddListener(this);
			}
			// Marks the play as used only after all the start checks have passed.
			_hasPlayed = true;
			_lastTimeCameraCut = Time.time;

			PlayerController.Instance.AddInputLock(this);

			// The pitch is saved so DoEndSequence can write it into _cameraHintAfterCutscene.
			if (CameraManager.Instance.IsCinemachineActive && _setHintPitchToOriginalPitch)
			{
				_originalCinemachineCameraPitch = CameraManager.Instance.GetCurrentCinemachinePitch();
			}

            //If you're using the new cut offs you don't need this (you don't need this fade out but the new cut offs use the camera being blended out so we need _deprecatedCameraFadeOutTime > 0 (or fading out the camera otherwise, which no one is doing ))
            if (_deprecatedCameraFadeOutTime > 0f || _onlyFadeOutForCutToFirstCamera)
			{
                // The fade stays held until ReleaseFadeOut at the end of this method. Teleporting
                // and camera moves happen while the screen is faded out.
                yield return GlobalFadeController.RequestFadeOut(this);
			}
			// Update may copy camera settings every frame from now on.
			_shouldUpdateCameraSettings = true;
			
			// The HUD is hidden unless a Shamrock trinket sits under this object. DoEndSequence
			// removes the lock.
			var trinket = GetComponentInChildren<Trinket>();
			if (trinket == null || trinket.GetTrinketType() != TrinketType.Shamrock)
			{
				if (FlatscreenHUDCamera.Instance != null)
				{
					FlatscreenHUDCamera.Instance.AddHideHudLock(this);
				}
			}

			SharedTrigger.Send(_sequenceStartedSender, gameObject);
			// The sound is posted only for legacy dialogue cutscenes, as PostCutsceneAudioEvent
			// checks.
			PostCutsceneAudioEvent(_cutsceneStartAudioEvent);
			    PlayerController.Instance.AddPositionLock(this);
            // The pre-teleport pose is saved so DoEndSequence can warp the player back when
            // _returnPlayerToPreTeleportPosition is set.
            if (_teleportPlayer && _teleportPlayerTransform != null)
            {
                _preTeleportPosition = PlayerController.Instance.transform.position;
                _preTeleportRotation = PlayerController.Instance.transform.rotation;
                PlayerController.Instance.Warp(_teleportPlayerTransform, true, true);
            }
            //This fake matrix moving NEEDS to happen after teleport.
            //Reset and reparent the camera under the cinemachine camera before doing holdover's, or else the hintPitch gets reset when it shouldnt
            if (CameraManager.Instance.IsCinemachineActive)
            {
                if (_setHintPitchToOriginalPitch)
				{
                    _originalCamLocalPos = CameraManager.Instance.GetCameraGameObject().transform.localPosition;
                    _originalCamLocalRot = CameraManager.Instance.GetCameraGameObject().transform.localRotation;
                }
                // Zeroes the camera object's local pose under the Cinemachine rig. The original
                // pose is saved, and restored at the end, only when _setHintPitchToOriginalPitch
                // is set.
                CameraManager.Instance.GetCameraGameObject().transform.localPosition = Vector3.zero;
				CameraManager.Instance.GetCameraGameObject().transform.localRotation = Quaternion.identity;
            }

            //I think it is cool to start the talking after everything is done
            if (_hasLegacyCutsceneDialogue)
			{
				// Dialogue starts only after the teleport and the camera reset. DoDialogue returns
				// once StartDialogue has been called, not when the dialogue ends.
				yield return this.DoDialogue();
			}

			if (!GameConfiguration.InVrCameraMode())
			{
                CameraManager.Instance.GetFlatScreenCamera().RemoveAllInputRotation();
			}

			CameraManager manager = CameraManager.Instance;
			UnityEngine.Camera currentCamera = manager.GetCameraComponent();
			manager.CameraEnabled = false;
			// The hint for after the cutscene is sent now, while the camera is still under
			// cutscene control.
			if (_cameraHintAfterCutscene != null)
			{
				CameraManager.Instance.FreeLookCameraModifier.transform.SendEvent(new CameraHintEvent(this, _cameraHintAfterCutscene));
			}

			if (_disablePlayerVisualsInCutscene)
			{
				EnablePlayer(false);
			}
			// The gameplay field of view is saved before the first cut overwrites it.
			_prevFoV = currentCamera.fieldOfView;
			
			bool hasAnim = false;
			// The first cut is applied directly, not through CopyCameraSettings. Position is
			// always copied, but field of view and rotation only when there is a flat-screen
			// camera.
			if (_cinematicCamerasToCopy != null && _currentCinematicCameraIndex < _cinematicCamerasToCopy.Count)
			{
				var effectiveIndex = _currentCinematicCameraIndex;
				var toCopy = _cinematicCamerasToCopy[effectiveIndex].CinematicCameraToCopy;
				if (manager.GetFlatScreenCamera() != null)
				{
					currentCamera.fieldOfView = toCopy.fieldOfView;
					manager.transform.rotation = toCopy.transform.rotation;
				}
				manager.transform.position = toCopy.transform.position;
				hasAnim = StartCameraAnimation();
			}
			if (_hasLegacyCutsceneDialogue && !hasAnim)
			{
				CameraManager.Instance.FreeLookCameraModifier.SendEvent(new LookAroundEvent(_cinematicCamerasToCopy[_currentCinematicCameraIndex].CinematicCameraToCopy.transform.rotation));
			}
			else
			{
				CameraManager.Instance.FreeLookCameraModifier.SendEvent(new LookAroundEvent(false));

			}
			// The screen is still faded out here. Disabling the object sends OnDisable, which
			// releases the fade.
			if (PlayerController.IsPlayerDeadForReals())
			{
				//we are already faded out
				gameObject.SetActive(false);
				yield break;
			}

			yield return GlobalFadeController.ReleaseFadeOut(this);
		}

		private IEnumerator DoEndSequence()
		{
			// Without an active cutscene there is nothing to restore. This also covers a second
			// end request arriving after the first one finished.
			if (!_inProgress)
			{
				yield break;
			}
			_isEnding = true;
			CameraManager manager = CameraManager.Instance;
			// The exit style is decided before any camera or player state is restored, because it
			// depends on the current cinematic camera and the player's position.
			_useSmoothCameraExit = CalculateSmoothCameraExit();
			CameraManager.Instance.FreeLookCameraModifier.SendEvent(new LookAroundEvent(false));
			// A smooth Cinemachine exit skips the fade, so the blend is visible. A hard cut is
			// hidden behind a fade.
			if (_doesEndFadeIn)
			{
				if (!manager.IsCinemachineActive || !_useSmoothCameraExit)
				{
					yield return GlobalFadeController.RequestFadeOut(this);
				}
			}
			PostCutsceneAudioEvent(_cutsceneEndAudioEvent);
			if (_disablePlayerVisualsInCutscene)
			{
				EnablePlayer(true);
			}
			PlayerController.Instance.RemovePositionLock(this);
			PlayerController.Instance.RemoveInputLock(this);
			// The player either returns to the saved pose or has its forward reset.
			if (_teleportPlayer && _returnPlayerToPreTeleportPosition && _teleportPlayerTransform != null)
			{
				PlayerController.Instance.Warp(_preTeleportPosition, false, false);
				PlayerController.Instance.transform.rotation = _preTeleportRotation;
			}
			else
			{
				PlayerController.Instance.ResetForward();
			}
			UnityEngine.Camera currentCamera = manager.GetCameraComponent();
			CameraMotor currentMotor = CameraMotor.Instance;
			manager.CameraEnabled = true;
			
			// The brain's default blend is saved so a temporary Cut blend can be undone after one
			// frame.
			CinemachineBlendDefinition brainDefaultBlend = manager.CinemachineBrain.m_DefaultBlend;
			if (CameraManager.Instance.IsCinemachineActive)
			{
				if (_setHintPitchToOriginalPitch)
				{
					CameraManager.Instance.GetCameraGameObject().transform.localPosition = _originalCamLocalPos;
					CameraManager.Instance.GetCameraGameObject().transform.localRotation = _originalCamLocalRot;
				}
				// Unsoloing the virtual camera hands the view back to the normal Cinemachine
				// cameras, using the blend set just below.
				CinemachineBrain.SoloCamera = null;
				if (!_useSmoothCameraExit)
				{
					manager.CinemachineBrain.m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.Cut, 0f);
				}
				else
				{
					manager.CinemachineBrain.m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, _smoothExitTransitionTime);
				}
				
				if (_setHintPitchToOriginalPitch)
				{
					_cameraHintAfterCutscene.YSplineValue = _originalCinemachineCameraPitch;
				}
			}
			if (manager.GetFlatScreenCamera() != null)
			{
				// Restores the saved field of view once, then clears it.
				if (_prevFoV > 0f)
				{
					currentCamera.fieldOfView = _prevFoV;
					_prevFoV = 0f;
				}
			}
			// Waits one frame so the brain switches cameras with the Cut blend, then puts the
			// saved default back.
			if (manager.IsCinemachineActive && !_useSmoothCameraExit)
			{
				yield return null;
				manager.CinemachineBrain.m_DefaultBlend = brainDefaultBlend;
			}
			currentMotor.Warp(true, true);
			SharedTrigger.Send(_sequenceEndedSender, gameObject);
			if (FlatscreenHUDCamera.Instance != null)
			{
				FlatscreenHUDCamera.Instance.RemoveHideHudLock(this);
				if (SubtitleSequenceManager.Instance != null)
				{
					SubtitleSequenceManager.Instance.EndSubtitles();
				}
			}
			// Drops the fade taken at the start of this method, or in DoSequence if none was taken
			// here.
			GlobalFadeController.ReleaseFadeOutFireAndForget(this);

			// Resets the progress through the cuts so a later play begins at the first cut.
			_currentCinematicCameraIndex = 0;
			_currentTextBubbleIndex = 0;
			_inProgress = false;
			// Matches the draw-behind lock that DoSequence takes when _disableDrawBehind is set.
			PlayerController.Instance.VisualController.DrawBehindDisabler.RemoveLock(this);
			CutsceneSequence.LastCutsceneEndTime = Time.time;
			RemoveActiveCutscene(this);
			CutsceneSequence.AllowPlayerControllerFadeIn = false;
			if (_hackForceCameraWaveOnEnd)
			{
				CameraManager.Instance.GetFlatScreenCamera().LevelStartCinemachineHeadlook();
			}
		}

		/// <summary>
		/// Checks in this order: forced hard cut, forced smooth, legacy dialogue (smooth), no
		/// cinematic camera (hard), within 10 units (smooth), then on screen. The point tested is
		/// the player's position raised by the collider height. A viewport point of (0.5, 0.5, 3)
		/// is on screen, because x and y lie in 0 to 1 and z is in front of the camera.
		/// </summary>
		private bool CalculateSmoothCameraExit()
		{
			if (_forceHardCutCameraExit)
			{
				return false;
			}
			if (_forceSmoothCameraExit)
			{
				return true;
			}
			if (_hasLegacyCutsceneDialogue)
			{
				return true;
			}
			if (_currentCinematicCamera == null)
			{
				return false;
			}
			Vector3 viewPos = _currentCinematicCamera.WorldToViewportPoint(PlayerController.Instance.transform.position + Vector3.up * PlayerController.Instance.Collider.height);
			bool onScreen = viewPos.x < 1f && viewPos.x > 0f && viewPos.y < 1f && viewPos.y > 0f && viewPos.z > 0f;
			float distance = Vector3.Distance(_currentCinematicCamera.transform.position, PlayerController.Instance.transform.position);
			if (distance < _maxDistanceToDoOffScreenSmoothExit)
			{
				return true;
			}
			if (onScreen)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A restart while playing is refused only when simultaneous cutscenes are not allowed.
		/// </summary>
		private void StartSequenceTriggerListener()
		{
			if (!_allowSimultaneousCutscenes && _inProgress)
			{
				return;
			}
			
			StartCoroutine(DoSequence());
		}

		private void EndSequenceTriggerListener()
		{
			// Stops every coroutine on this component, including a running DoSequence, cut or
			// dialogue wait, before the end sequence starts.
			StopAllCoroutines();
			StartCoroutine(DoEndSequence());
		}

		/// <summary>
		/// Ends the cutscene only for legacy dialogue cutscenes, unless inputBypass forces it.
		/// </summary>
		public void EndCutscene(bool inputBypass = false)
		{
			if (_hasLegacyCutsceneDialogue || inputBypass)
			{
				EndSequenceTriggerListener();
			}
		}

		/// <summary>
		/// Hiding the player takes control, adds position and visual hide locks, and forces the
		/// default state with no jump. Showing the player reverses all of these. Both directions
		/// zero the horizontal velocity and the target velocity.
		/// </summary>
		private void EnablePlayer(bool enable)
		{
			var controller = PlayerController.Instance;
			if (!enable)
			{
				controller.AddPositionLock(this);
			}
			else
			{
				controller.RemovePositionLock(this);
			}

			if (enable)
			{
				ReleaseControl();
				controller.VisualController.RemoveVisualHideLock(this);
			}
			else
			{
				TakeControl();
				controller.VisualController.AddVisualHideLock(this);
				controller.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
			}

			controller.SetXZVelocity(Vector3.zero);
			controller.SetTargetXZVelocity(Vector3.zero);
		}

		private void PostCutsceneAudioEvent(string audioEvent)
		{
			// Sounds are posted only for legacy dialogue cutscenes and only for non-empty event
			// names.
			if (_hasLegacyCutsceneDialogue && !string.IsNullOrEmpty(audioEvent))
			{
				PlayfulAudio.PostEventAt(audioEvent, transform.position);
			}
		}

		private void OnDestroy()
		{
			// If the object is destroyed mid-cutscene, camera control goes back to the
			// CameraManager.
			if (_inProgress)
			{
				if (!CameraManager.Instance.CameraEnabled)
				{
					CameraManager.Instance.CameraEnabled = true;
				}
			}
		}

		/// <summary>
		/// Draws the shared-trigger links in the editor. When the range is above zero, it also
		/// draws the range circle around the teleport target.
		/// </summary>
		private void OnDrawGizmos()
		{
			VisualLinkManager.DrawInputTrigger(_startSequenceListener, this);
			VisualLinkManager.DrawInputTrigger(_endSequencerListener, this);
			VisualLinkManager.DrawOutputTrigger(_sequenceStartedSender, this);
			VisualLinkManager.DrawOutputTrigger(_sequenceEndedSender, this);
			if (_teleportPlayerTransform != null && _triggerRange > 0f)
			{
				Gizmos.color = Color.yellow;
				HelperFunctions.DrawGizmoWireCircle(_teleportPlayerTransform.position, _triggerRange);
			}
		}
	}
}
