/*
 * Runs an NPC's dialogue: it evaluates a dialogue stack, pops lines, strips their markup into tag
 * metadata and shows them on either the shared dialogue text or a walk-by popup text. Dialogue
 * starts from a context interaction, an external DoDialogueStack call, a legacy cutscene hook, or
 * automatically for LegacyMandatory speakers when the player comes close. Update steps a small
 * state machine. Display waits a minimum time and then becomes DisplayWithContinue, where Forward
 * input calls AdvanceDialogue; that call first reveals the page and then moves to the next
 * embedded page, the next text-mesh page or the end of the line. While a speaker is displaying,
 * characters roll out at a timed rate and animation tags are applied each frame. The static
 * _currentSpeaker lets only one speaker own the shared text at a time, and the static wait list is
 * released whenever a speaker finishes its stack.
 */
using System;
using System.Collections.Generic;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Context;
using Playful.SuperLucky.Gameplay.Npc;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Sequences;
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using TMPro;
using UnityEngine;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.DialogueSystem;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.DialogueSystemV2
{
	[HelpURL("https://docs.example/wiki/dialogue-system")]
	public class NpcSpeaker : MonoBehaviour
	{
		/// <summary>
		/// Coroutine yield that keeps waiting until SignalDialogueEnd sets KeepWaiting to false;
		/// the constructor lazily creates the static list and registers the instance in it.
		/// </summary>
		public class WaitForDialogueFinish : CustomYieldInstruction
		{
			public bool KeepWaiting = true;
			
			public WaitForDialogueFinish()
			{
				if (NpcSpeaker._dialogueWaits == null)
				{
					NpcSpeaker._dialogueWaits = new List<NpcSpeaker.WaitForDialogueFinish>();
				}
				// Because registration happens in the constructor, yielding a new instance is
				// enough for it to be released by the next dialogue end of any speaker.
				NpcSpeaker._dialogueWaits.Add(this);
			}
			
			public override bool keepWaiting => KeepWaiting;
		}
		/// <summary>
		/// Interact gets a ContextInteractor in Initialize, LegacyCutscene gets the legacy cutscene
		/// interface, Popup uses the popup text and skips player locks, and LegacyMandatory
		/// auto-starts from Update; Timeline has no branch of its own here.
		/// </summary>
		public enum DialogueType
		{
			Interact,
			Timeline,
			Popup,
			LegacyCutscene,
			LegacyMandatory
		}

		/// <summary>
		/// TopValid plays one popped line and then ends; AllValid keeps popping in
		/// HandleLineComplete while the stack still has a top entry.
		/// </summary>
		public enum PlayMode
		{
			TopValid,
			AllValid
		}

		private const string CutsceneEnterAudioEvent = "CutsceneEnter";
		private const string CutsceneExitAudioEvent = "CutsceneExit";

		private enum DisplayState
		{
			PressToTalk,
			Display,
			DisplayWithContinue
		}
		
        [CharacterName]
        public int ActorIdentifier = -1;
        [SerializeField]
        private bool _shouldFacePlayer = true;
        private const float _lerpTimeLookAt = 0.1f;

        private LookAtTarget _lookAt;

        /// <summary>
        /// When supplied, it replaces the speaker's own stack and play mode for one run, suppresses
        /// the completion trigger and the exit effect, and can hide the continue prompt.
        /// </summary>
        public class ModalDialogueInfo
		{
			public DialogueStackV2 Stack;
			public PlayMode DialoguePlayMode;
			public bool ShowContinuePrompt = true;
		}
		
		private const float _minNextDialogueTime = 0.25f;
		private const float _delayBeforeCanTalkAgain = 1f;
		private const float _lettersPerSecond = 30f;
		/// <summary>
		/// Halves the reveal speed after punctuation: at 30 letters per second the per-letter delay
		/// goes from about 0.033s to about 0.067s.
		/// </summary>
		private const float _punctuationSpeedModifier = 0.5f;

		// SFX
		private const string _sfxInteractButtonUp = "ui_text_a_button_appear";
		private const string _sfxInteractButtonDown = "ui_text_a_button_hide";
		private const string _sfxEllipseUp = "ui_text_ellipse_appear";
		private const string _sfxEllipseDown = "ui_text_ellipse_hide";
		private const string _sfxInteractBegin = "ui_text_dialog_spawn";
		private const string _sfxInteractEnd = "ui_text_dialog_hide";
		private const string _sfxInteractAdvanceAppear = "ui_text_a_button_appear";
		private const string _sfxInteractAdvance = "ui_text_a_button_select";

		private const string _talkingAnimTrigger = "Talking";

		/// <summary>
		/// Static, so waits are shared across every speaker and any speaker's finished stack
		/// releases all of them.
		/// </summary>
		private static List<NpcSpeaker.WaitForDialogueFinish> _dialogueWaits;
		
		[FormerlySerializedAs("InteractOffset")] [HideInInspector] [SerializeField] private Vector3 _archivedInteractOffset;

		[SerializeField]
		[SharedTrigger(VisualLinkType.Signal, true)]
		private string _sendOnAllComplete;

		private GameObject _contextPrefab;

		[SerializeField]
		private VoiceProfile _voiceProfile;

		private bool _isInitialized = false;

		private ModalDialogueInfo _currentModalDialogue;

		// Component references
		private ContextInteractor _contextInteractor;
		private TextAnimatorV2 _textAnimator;
		private Animator _animator;

		// Display state and dialogue data
		private DisplayState _displayState = DisplayState.PressToTalk;
		private float _currentLineStartTime;
		private float _currentCharacterAppearTime;
		private string _currentText;
		private string _remainingPagesText;
		private TMP_Text _targetTextMesh;

		public bool UseCustomDialogueCamOffset = false;
		public Vector3 CustomDialogueCamOffset;
		[SerializeField]
		private TMP_Text _textMesh;

		[Tooltip("How the dialogue is driven, Popup happen on walk-by, Interact is normal ui dialogues, Timeline is triggered through timeline")]
		public DialogueType Type = DialogueType.Interact;
		[Tooltip("How dialogues on the stack are fed to the dialogue system")]
		public PlayMode DialoguePlayMode = PlayMode.TopValid;

		public DialogueStackV2 DialogueStack;

		/// <summary>
		/// Lazily cached on first access: Popup takes the popup manager's text, every other type
		/// takes the dialogue manager's text, so changing Type afterwards does not switch targets.
		/// </summary>
		private TMP_Text TargetTextMesh
		{
			get
			{
				if (_targetTextMesh == null)
				{
					if (Type == DialogueType.Popup)
					{
						_targetTextMesh = NpcSpeakerPopupManager.GetTargetTextMeshProComp();
					}
					else
					{
						_targetTextMesh = DialogueManager.Instance.DialogueText;
					}
				}

				return _targetTextMesh;
			}
		}

		public Vector3 ButtonPosition => transform.position + ButtonOffset;
		public Vector3 ButtonOffset { get; private set; }

		public Vector3 InteractPosition => transform.position + InteractOffset;
		public Vector3 InteractOffset { get; private set; }

		[Tooltip("If true, the interact center will be at the position of the game object, not at the button's position")]
		public bool MakeInteractAndButtonOffsetsExclusive;

		public ContextInteractor Interactor => _contextInteractor;

		private static NpcSpeaker _currentSpeaker;

		/// <summary>
		/// pageToDisplay is 1-based while pageInfo is 0-based, hence the minus one.
		/// </summary>
		private TMP_PageInfo _currentPage => TargetTextMesh.textInfo.pageInfo[TargetTextMesh.pageToDisplay - 1];

		private List<TextFormattingUtility.TagMetadata> _currentTagDatas;
		private VoiceProfile.Emotion _currentEmotion = VoiceProfile.Emotion.Neutral;

		private NpcSpeakerLegacyCutsceneInterface _legacyCutsceneInterface;

		/// <summary>
		/// Modal info overrides the serialized stack and play mode only while _currentModalDialogue
		/// is set; HandleLineComplete clears it at the end of the run.
		/// </summary>
		private DialogueStackV2 _activeDialogueStack => _currentModalDialogue == null ? DialogueStack : _currentModalDialogue.Stack;
		private PlayMode _activePlayMode => _currentModalDialogue == null ? DialoguePlayMode : _currentModalDialogue.DialoguePlayMode;

		private bool _hasShownLegacyMandatory;

		/// <summary>
		/// Squared so IsInRange avoids a square root; it is computed once in Initialize, so later
		/// InteractDistance changes do not affect IsInRange.
		/// </summary>
		private float _autoShowSqrDistance;
		private bool _isInRange;

		private PlayfulAudioObject _lineAudioObject;

		[Tooltip("How far from the calculated center bounds of the mesh renderers and attachments. Represented by Cyan sphere gizmo")]
		public float InteractDistance = 5;

		[Tooltip("How far above should interact button appear from the calculated bounds of the top of the mesh renderers and attachments. Represented by small magenta sphere gizmo. Default value should work in most cases")]
		public float InteractButtonOffsetY = 1;

		/// <summary>
		/// Sets every registered wait to stop waiting; it runs only when a run ends, not after each
		/// line.
		/// </summary>
		private static void SignalDialogueEnd()
		{
			if (_dialogueWaits != null)
			{
				foreach (WaitForDialogueFinish finish in _dialogueWaits)
				{
					finish.KeepWaiting = false;
				}
			}
		}

		/// <summary>
		/// Initialize can return early when managers are missing, leaving _isInitialized false so
		/// it is retried on the next enable or DoDialogueStack.
		/// </summary>
		private void OnEnable()
		{
			if (!_isInitialized)
			{
				Initialize();
			}

			if (_contextInteractor != null)
			{
				_contextInteractor.enabled = true;
			}
		}

		/// <summary>
		/// Forcing PressToTalk removes the player locks for non-popup types, and popping from the
		/// popup manager keeps a disabled speaker out of popup selection.
		/// </summary>
		private void OnDisable()
		{
			if (_contextInteractor != null)
			{
				_contextInteractor.enabled = false;
			}

			SetState(DisplayState.PressToTalk);
			NpcSpeakerPopupManager.PopSpeaker(this);
		}

		private DialogueActorRegistry.DialogueActor _actor;

		/// <summary>
		/// Order matters: _animator must be found before CalculateContextInteractorOffsets, which
		/// branches on it, and the offsets must be computed before they are copied into the
		/// ContextInteractor.
		/// </summary>
		private void Initialize()
		{
			if (DialogueManager.Instance == null)
			{
				DebugPlayful.LogError("Dialogue manager not initialized");
				return;
			}

			if (NpcSpeakerRegistry.Instance == null)
			{
				DebugPlayful.LogError("Could not find npc speaker registry");
				return;
			}

			_animator = GetComponentInChildren<Animator>();
			if (_animator != null)
			{
				_lookAt = _animator.GetComponentInParent<LookAtTarget>();
			}

			CalculateContextInteractorOffsets();
			_autoShowSqrDistance = InteractDistance * InteractDistance;

			_contextPrefab = NpcSpeakerRegistry.Instance.ContextButtonPrefab;
			if (Type == DialogueType.Interact)
			{
				_contextInteractor = HelperFunctions.EnsureComponent<ContextInteractor>(this);
				_contextInteractor.InteractionOffset = InteractOffset;
				_contextInteractor.InteractionDistance = InteractDistance;
				_contextInteractor.ContextButtonOffset = ButtonOffset;
				_contextInteractor.InteractionType = ContextInteractor.ContextInteractionType.DialogueStart;
				_contextInteractor.InputButton = ContextInteractor.ContextInput.Interact;
				_contextInteractor.ContextButtonPrefab = _contextPrefab;
				_contextInteractor.Speaker = this;
			}
			else if (Type == DialogueType.LegacyCutscene)
			{
				_legacyCutsceneInterface = HelperFunctions.EnsureComponent<NpcSpeakerLegacyCutsceneInterface>(this);
				_legacyCutsceneInterface.Speaker = this;
			}

			_textAnimator = HelperFunctions.EnsureComponent<TextAnimatorV2>(this);

			_activeDialogueStack.Initialize(gameObject);
			_isInitialized = true;
		}

		/// <summary>
		/// Acts only while this is still the current speaker, so a delayed call that lands after
		/// another speaker has taken over does nothing.
		/// </summary>
		private void ResetPageAndInteractor()
		{
			if (_currentSpeaker == this)
			{
				TargetTextMesh.pageToDisplay = 1;
				if (_contextInteractor != null)
				{
					_contextInteractor.enabled = true;
				}

                _currentSpeaker = null;
			}
		}

		/// <summary>
		/// Returns early on the same state, so the Display reset of visible characters and timers
		/// only happens on a real transition.
		/// </summary>
		private void SetState(DisplayState newState)
		{
			if (_displayState == newState)
				return;

			DisplayState lastState = _displayState;
			_displayState = newState;
			switch (_displayState)
			{
				case DisplayState.PressToTalk:
					_currentEmotion = VoiceProfile.Emotion.Neutral;
					if (Type != DialogueType.Popup)
					{
						DialogueManager.Instance.SetDialoguePlaying(false, null);
						PlayerController.Instance.RemoveInputLock(this);
						PlayerController.Instance.RemovePositionLock(this);
	                    PlayerController.Instance.Input.ConsumeAllActionInput();

	                    // Page reset and interactor re-enable are delayed by one second so the NPC
	                    // cannot be re-triggered right after the dialogue closes.
	                    HelperFunctions.DelayAction(this, ResetPageAndInteractor, _delayBeforeCanTalkAgain);
	                }

						// The actor may never have been looked up on this path, so it is fetched
						// here to release the portrait load requested in DoDialogueStack.
						if (_actor == null)
						{
							_actor = DialogueManager.Instance.ActorRegistry.GetActorByIndex(ActorIdentifier);
						}
						if (_actor != null)
						{
							_actor.ReleasePortraitLoadRequest(this);
						}
					break;
				case DisplayState.Display:
					if (Type != DialogueType.Popup)
					{
						DialogueManager.Instance.SetDialoguePlaying(true, gameObject);
						DialogueManager.Instance.SetLeftPortrait(ActorIdentifier, _currentEmotion);
              			DialogueManager.Instance.SetNameTextForIndex(ActorIdentifier);
						DialogueManager.Instance.BloopLeftPortrait();
						DialogueManager.Instance.SetShowContinueButton(false);
						if (_contextInteractor != null)
						{
							_contextInteractor.enabled = false;
						}

						if (_shouldFacePlayer && !CutsceneSequence.HasActiveCutscene
                        	&& _lookAt != null && _lookAt.enabled)
						{
							_lookAt.FaceTowardsTarget();
						}
					}

					// Resets the previous owner of the text if it is another speaker, or this
					// speaker when it enters Display fresh; advancing from DisplayWithContinue
					// keeps the current page.
					if (_currentSpeaker != null)
					{
						if (_currentSpeaker != this || (lastState != DisplayState.Display && lastState != DisplayState.DisplayWithContinue))
						{
							_currentSpeaker.ResetPageAndInteractor();
						}
					}

                _currentSpeaker = this;
                // Zero visible characters and fresh timestamps make RollOutText reveal the new
                // text from its start.
                TargetTextMesh.maxVisibleCharacters = 0;
                    _currentLineStartTime = _currentCharacterAppearTime = Time.time;
                    break;
                case DisplayState.DisplayWithContinue:
                    // The prompt shows for normal runs and for modal runs unless they set
                    // ShowContinuePrompt to false.
                    if (_currentModalDialogue == null || _currentModalDialogue.ShowContinuePrompt)
					{
						DialogueManager.Instance.SetShowContinueButton(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// A popup counts as displaying whenever the popup manager marks it active, even while its
        /// own state is PressToTalk.
        /// </summary>
        private bool IsDisplaying => _displayState == DisplayState.Display || _displayState == DisplayState.DisplayWithContinue
                                                                           || (Type == DialogueType.Popup && NpcSpeakerPopupManager.IsActiveSpeaker(this));

		/// <summary>
		/// Starts a run. It takes any override from the interactor, saves the record in the hub
		/// outside cutscenes, initializes lazily, re-evaluates the active stack and requests the
		/// portrait. It then shows the first line and, for non-popup types, locks the player and
		/// turns them.
		/// </summary>
		public void DoDialogueStack(ModalDialogueInfo modalDialogueInfo = null)
		{
			if (_contextInteractor != null && _contextInteractor.HasOverrideDialogueStack())
            {
				modalDialogueInfo = _contextInteractor.GetOverrideModalDialogueInfo();
            }

			if (GameConfiguration.IsInHub && !CutsceneSequence.HasActiveCutscene)
			{
				SuperLuckyRecordManager.Instance.Save();
			}

			if (!_isInitialized)
			{
				Initialize();
			}

			_currentModalDialogue = modalDialogueInfo;

			_activeDialogueStack.Initialize(gameObject);
			_activeDialogueStack.EvaluateStack();
			
			_actor = DialogueManager.Instance.ActorRegistry.GetActorByIndex(ActorIdentifier);
			if (_actor != null)
			{
				_actor.RequestPortraitLoad(this);
			}

			// With nothing valid, a normal run fires the completion trigger immediately; a modal
			// run is cleared without it.
			if (!_activeDialogueStack.HasAnyValid())
			{
				if (_currentModalDialogue == null)
				{
					SharedTrigger.Send(_sendOnAllComplete, gameObject);
				}
				_currentModalDialogue = null;
				return;
			}

            DoNextDialogue();

			if (Type != DialogueType.Popup)
			{
				PlayerController.Instance.AddInputLock(this);
				PlayerController.Instance.AddPositionLock(this);
                // Uses the legacy forward direction only for a non-modal legacy cutscene with
                // FaceInteractForward set; otherwise the player turns toward the NPC.
                bool isLegacyWithForward = Type == DialogueType.LegacyCutscene
                                           && _currentModalDialogue == null
                                           && _legacyCutsceneInterface != null
                                           && _legacyCutsceneInterface.FaceInteractForward;
                if (isLegacyWithForward)
				{
					Vector3 legacyForward = Vector3.forward;
					if (_legacyCutsceneInterface.GetLegacyInteractForward(out legacyForward))
					{
                        PlayerController.Instance.VisualController.SetLookForwardLerpTarget(legacyForward, _lerpTimeLookAt, true);
					}
                }
                else
                {
                    Vector3 toNpc = transform.position - PlayerController.Instance.transform.position;
                    toNpc.y = 0; // Counteract floating point imprecision when the NPC's y != the player's y
                    PlayerController.Instance.VisualController.SetLookForwardLerpTarget(toNpc, _lerpTimeLookAt, true);
				}

				if (_currentModalDialogue == null)
				{
					EffectUtil.PlayEffect(this, CutsceneEnterAudioEvent, false, false);
				}
			}
		}

		/// <summary>
		/// Pops the next line with its emotion name, per-line reactions and voiceover event,
		/// applies them, enters Display and starts the talking animation.
		/// </summary>
		private void DoNextDialogue()
		{
			if (_activeDialogueStack != null)
			{
				string portraitURL = string.Empty;
				
				SharedTriggerableReaction[] actionsByLine = null;
				string lineVoiceoverEventName = string.Empty;

				string nextDialogue = _activeDialogueStack.Pop(out portraitURL, ref actionsByLine, out lineVoiceoverEventName);

				// Splits at the first page tag: for "Hi<page>Bye" the index is 2, removing 2 + 6
				// characters leaves "Bye" as remaining text, and the current text becomes "Hi"; 6
				// is the tag length.
				int firstPageTagIndex = nextDialogue.IndexOf("<page>");
				if (firstPageTagIndex >= 0)
				{
					_remainingPagesText = nextDialogue.Remove(0, firstPageTagIndex + 6);
					nextDialogue = nextDialogue.Remove(firstPageTagIndex);
				}

				// Tag metadata indices refer to the stripped text and are used by RollOutText and
				// AnimateText.
				TargetTextMesh.text = TextFormattingUtility.ProcessAndStripMarkup(nextDialogue, out _currentTagDatas);

				// The portrait string doubles as an emotion name; empty or unknown names fall back
				// to Neutral, so the Enum.Parse below always gets a defined member.
				if (string.IsNullOrEmpty(portraitURL))
				{
					portraitURL = VoiceProfile.Emotion.Neutral.ToString();
				}
				else if (!Enum.IsDefined(typeof(VoiceProfile.Emotion), portraitURL))
				{
					portraitURL = VoiceProfile.Emotion.Neutral.ToString();
				}
				
				_currentEmotion = (VoiceProfile.Emotion)Enum.Parse(typeof(VoiceProfile.Emotion), portraitURL);

				if (actionsByLine != null)
				{
					for (int i = 0; i < actionsByLine.Length; i++)
					{
						actionsByLine[i].React(false);
					}
				}

				if (!string.IsNullOrEmpty(lineVoiceoverEventName))
				{
					// Storing the audio object makes DoAnimationAndVoice skip the voice-profile
					// sound while the voiceover runs.
					PlayfulAudio.PostEventAttached(lineVoiceoverEventName, transform, out _lineAudioObject);
				}
			}

			SetState(DisplayState.Display);
			
			// A popup shows its whole first page at once; other types restart at page 1 and roll
			// out.
			if (Type == DialogueType.Popup)
            {
                TargetTextMesh.maxVisibleCharacters = _currentPage.lastCharacterIndex + 1;
			}
			else
			{
				TargetTextMesh.pageToDisplay = 1;
			}

			DoAnimationAndVoice();
		}

		/// <summary>
		/// Moves to the next text-mesh overflow page, starting the reveal at the previous page's
		/// last character index instead of zero, so only the new page rolls out.
		/// </summary>
		private void DoNextPage()
        {
            if (Type == DialogueType.Popup)
            {
                _currentLineStartTime = _currentCharacterAppearTime = Time.time;
            }

			SetState(DisplayState.Display);
			TargetTextMesh.maxVisibleCharacters = _currentPage.lastCharacterIndex;
			TargetTextMesh.pageToDisplay++;

            DoAnimationAndVoice();
        }

        /// <summary>
        /// Same page-tag split as DoNextDialogue on the stored remainder; with no further tag the
        /// remainder becomes null, so AdvanceDialogue then falls through to the page-count checks.
        /// </summary>
        private void DoNextRemainingPage()
        {
            string nextPageText = _remainingPagesText;

            int nextPageTagIndex = nextPageText.IndexOf("<page>");
            if (nextPageTagIndex >= 0)
            {
                _remainingPagesText = nextPageText.Remove(0, nextPageTagIndex + 6);
                nextPageText = nextPageText.Remove(nextPageTagIndex);
            }
            else
            {
                _remainingPagesText = null;
            }

            TargetTextMesh.text = TextFormattingUtility.ProcessAndStripMarkup(nextPageText, out _currentTagDatas); 

            if (Type == DialogueType.Popup)
            {
                _currentLineStartTime = _currentCharacterAppearTime = Time.time;
            }

            SetState(DisplayState.Display);
            DoAnimationAndVoice();
        }

        public void ForceHideDialogue()
		{ 
			SetState(DisplayState.PressToTalk);
		}

        /// <summary>
        /// Linear scan over the animator parameters; DoAnimationAndVoice may call it up to five
        /// times per line.
        /// </summary>
        private bool AnimatorParameterExists(Animator animator, string emotionTalkingTrigger)
        {
            for (int i = 0; i < animator.parameters.Length; ++i)
            {
                AnimatorControllerParameter parameter = animator.parameters[i];
                if (parameter.name == emotionTalkingTrigger)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With an animator, fires the first trigger that exists, in this order: "Talking
        /// &lt;emotion&gt;", the same name with Angry written as Mad, "Talking Neutral", "Talking
        /// Default", then "Talking". For Angry with only "Talking Mad" defined, the second check
        /// fires. Without an animator, a voice-profile sound plays only when no line audio is
        /// already set.
        /// </summary>
        private void DoAnimationAndVoice()
        {
            if (_animator != null)
            {
                string emotionTalkingTrigger = "Talking " + _currentEmotion;
				string emotionTalkingTriggerMadRename = "Talking " +
				       (_currentEmotion == VoiceProfile.Emotion.Angry ? "Mad" : _currentEmotion.ToString());
                string neutralEmotionTalkingTrigger = "Talking " + VoiceProfile.Emotion.Neutral;
                string defaultTalkingTrigger = "Talking Default";
                
                if (AnimatorParameterExists(_animator, emotionTalkingTrigger))
                {
                    _animator.SetTrigger(emotionTalkingTrigger);
                }
                else if (AnimatorParameterExists(_animator, emotionTalkingTriggerMadRename))
                {
	                _animator.SetTrigger(emotionTalkingTriggerMadRename);
                }
                else if (AnimatorParameterExists(_animator, neutralEmotionTalkingTrigger))
                {
                    _animator.SetTrigger(neutralEmotionTalkingTrigger);
                }
                else if (AnimatorParameterExists(_animator, defaultTalkingTrigger))
                {
                    _animator.SetTrigger(defaultTalkingTrigger);
                }
                else if (AnimatorParameterExists(_animator, _talkingAnimTrigger))
                {
                    _animator.SetTrigger(_talkingAnimTrigger);
                }
                else
                {
                    DebugPlayful.LogError("No talking triggers exist in Animator", _animator.gameObject);
                }
            }
            else if (_voiceProfile != null && _lineAudioObject == null)
            {
                string eventName = _voiceProfile.GetEventNameForEmotion(_currentEmotion);
                if (!String.IsNullOrEmpty(eventName))
                {
                    PlayfulAudio.PostEventAttached(eventName, transform, out _lineAudioObject);
                }
            }
        }

        /// <summary>
        /// Non-popup lines accept advance input only after 0.25s in Display, by switching to
        /// DisplayWithContinue.
        /// </summary>
        private void UpdateNoContinue()
		{
			if (Type == DialogueType.Popup)
				return;

			if (Time.time - _currentLineStartTime > _minNextDialogueTime)
			{
				SetState(DisplayState.DisplayWithContinue);
			}
		}

		/// <summary>
		/// Stops the line's voiceover and then either plays the next line or ends the run, facing
		/// home, releasing locks, ending a legacy cutscene, releasing waits and firing the
		/// completion trigger.
		/// </summary>
		private void HandleLineComplete()
		{
			if (Type == DialogueType.LegacyCutscene && _currentModalDialogue == null)
			{
				_legacyCutsceneInterface.SendLineCompletionEvent();
			}
			
			if (_lineAudioObject != null && _lineAudioObject.IsActive())
			{
				_lineAudioObject.StopAndDestroy();
				Destroy(_lineAudioObject.gameObject);
			}
			_lineAudioObject = null;

			// In TopValid mode the run always ends after one line, even if the stack holds more.
			if (_activePlayMode == PlayMode.AllValid && _activeDialogueStack.HasTop())
			{
				DoNextDialogue();
			}
			else
			{
                if (_shouldFacePlayer
                    && _lookAt != null && _lookAt.enabled
                    && !CutsceneSequence.HasActiveCutscene
                    && Type != DialogueType.Popup)
				{
					_lookAt.FaceHomeDirection();
				}
                SetState(DisplayState.PressToTalk);

				if (Type == DialogueType.LegacyCutscene && _currentModalDialogue == null)
				{
					_legacyCutsceneInterface.EndCutscene();
				}
				
				SignalDialogueEnd();

				if (_currentModalDialogue == null)
				{
					EffectUtil.PlayEffect(this, CutsceneExitAudioEvent, false, false);
					SharedTrigger.Send(_sendOnAllComplete, gameObject);
				}
				// Cleared last so the modal checks above still see this run's state.
				_currentModalDialogue = null;
			}
		}

		/// <summary>
		/// Polls the Forward input each frame, but only while the continue state is active.
		/// </summary>
		private void UpdateWithContinue()
		{
			// Popup dialogues should always complete without the player button pressing
			if (Type == DialogueType.Popup)
				return;

			bool didAdvance = UIInputManager.Forward.WasPressed;
			if (didAdvance)
			{
                AdvanceDialogue();
			}
		}

		/// <summary>
		/// First reveals the whole current page. On the next call it advances in priority order:
		/// embedded remaining pages, then completion when on the last mesh page, then the next mesh
		/// page.
		/// </summary>
		public void AdvanceDialogue()
        {
            int targetedStopIndex = _currentPage.lastCharacterIndex;
            if (TargetTextMesh.maxVisibleCharacters < targetedStopIndex + 1)
            {
                // First finish showing the current page
                TargetTextMesh.maxVisibleCharacters = targetedStopIndex + 1;
            }
            else
            {
                // Now try to advance to the next dialogue
                if (!String.IsNullOrEmpty(_remainingPagesText))
                {
                    DoNextRemainingPage();
                }
                else if (TargetTextMesh.pageToDisplay >= TargetTextMesh.textInfo.pageCount)
                {
                    HandleLineComplete();
                }
                else // There's still more pages to go through before completion
                {
                    DoNextPage();
                }

                if (Type != DialogueType.Popup)
                {
                    PlayfulAudio.PostEventAt(_sfxInteractAdvance, transform.position);
                }
            }
        }

		/// <summary>
		/// Uses lastCharacterIndex as its threshold, while RollOutText and AdvanceDialogue target
		/// lastCharacterIndex + 1.
		/// </summary>
		public bool IsRollOutDone()
		{
			return TargetTextMesh.maxVisibleCharacters >= _currentPage.lastCharacterIndex;
		}

		/// <summary>
		/// Catches up several characters per frame when needed: at 30 letters per second each delay
		/// is about 0.033s, so a 0.1s frame reveals three. The appear time advances by exact
		/// delays, so the rate does not drift with frame time. A speed tag of 2 halves the delay,
		/// and the speed check uses the last shown character, so the pause comes after punctuation.
		/// </summary>
		private void RollOutText()
		{
			int targetedStopIndex = _currentPage.lastCharacterIndex;
			int targetVisibleCount = targetedStopIndex + 1;
			while (TargetTextMesh.maxVisibleCharacters < targetVisibleCount)
			{
				// For the character we're going to show, figure out how fast we want to show it
				int lastCharIndex = Mathf.Max(TargetTextMesh.maxVisibleCharacters - 1, 0);
				float speedModifier = char.IsPunctuation(TargetTextMesh.text[lastCharIndex])
					? _punctuationSpeedModifier
					: 1;

				foreach (TextFormattingUtility.TagMetadata metadata in _currentTagDatas)
				{
					if (metadata.Tag.Equals("speed")
					    && lastCharIndex >= metadata.StartIndex && lastCharIndex < metadata.EndIndex)
					{
						speedModifier *= metadata.FloatValue;
					}
				}

				// Using this speed, are we ready to show the character yet?
				var delayPerLetter = 1 / (_lettersPerSecond * speedModifier);
				if (Time.time > _currentCharacterAppearTime + delayPerLetter)
				{
					// We can show it! Advance the time this character AS IF it actually appeared then
					_currentCharacterAppearTime += delayPerLetter;
            			TargetTextMesh.maxVisibleCharacters++;
				}
				else
				{
					// Not yet; wait until the next frame to check this character
					break;
				}
			}
		}

		/// <summary>
		/// Begins animation on the text only once, at the first animation tag, applies each tag's
		/// range, and finalizes only if something began.
		/// </summary>
		private void AnimateText()
		{
			bool haveBegunAnimations = false;
			foreach (TextFormattingUtility.TagMetadata metadata in _currentTagDatas)
			{
				if (metadata.Tag.Equals("animation"))
				{
					if (!haveBegunAnimations)
					{
						_textAnimator.BeginAnimations(TargetTextMesh);
						haveBegunAnimations = true;
					}

					_textAnimator.ApplyAnimation(
						TargetTextMesh, metadata.Value, metadata.StartIndex, metadata.EndIndex);
				}
			}

			if (haveBegunAnimations)
			{
				_textAnimator.FinalizeAnimations(TargetTextMesh);
			}
		}

		/// <summary>
		/// One-shot auto start when the player is within InteractDistance of InteractPosition, in
		/// the default controller state, with no dialogue shown and no cutscene running; the flag
		/// blocks any repeat for this instance.
		/// </summary>
		private void CheckLegacyMandatoryStart()
		{
			if (Vector3.SqrMagnitude(PlayerController.Instance.transform.position - InteractPosition)
				< InteractDistance * InteractDistance
				&& PlayerController.Instance.ControllerState == PlayerControllerState.Default
				&& !DialogueManager.Instance.DialogueShown
				&& !CutsceneSequence.HasActiveCutscene
				&& !_hasShownLegacyMandatory)
			{
				DoDialogueStack();
				_hasShownLegacyMandatory = true;
			}
		}

		/// <summary>
		/// Measures from the object position, not InteractPosition, inclusive of the cached squared
		/// distance.
		/// </summary>
		public bool IsInRange(Vector3 position)
		{
			float distanceSqr = Vector3.SqrMagnitude(position - transform.position);
			return distanceSqr <= _autoShowSqrDistance;
		}

		/// <summary>
		/// Checks legacy auto start first, then steps the display state, then tracks popup range,
		/// and reveals and animates text last so it uses any state changed this frame.
		/// </summary>
		private void Update()
		{
			if (Type == DialogueType.LegacyMandatory)
			{
				CheckLegacyMandatoryStart();
			}

			switch (_displayState)
			{
				case DisplayState.Display:
					UpdateNoContinue();
					break;
				case DisplayState.DisplayWithContinue:
					UpdateWithContinue();
					break;
				default:
					break;
			}

            if (Type == DialogueType.Popup)
            {
                Vector3 playerPos = PlayerController.Instance.transform.position;
                bool isInRange = IsInRange(playerPos);
                // Pushes to or pops from the popup manager only when the in-range result changes,
                // not every frame.
                if (_isInRange != isInRange)
                {
                    _isInRange = isInRange;
                    if (_isInRange)
                    {
                        NpcSpeakerPopupManager.PushSpeaker(this);
                    }
                    else
                    {
                        NpcSpeakerPopupManager.PopSpeaker(this);
                    }
                }
            }

            if (IsDisplaying)
            {
                RollOutText();
                AnimateText();
            }
        }

		/// <summary>
		/// With an animator, bounds cover the skinned mesh plus enabled, active, non-particle
		/// renderers. InteractOffset is the bounds center and the button sits above the top: a
		/// center 1 up with extents.y 1 and the default offset gives (0,1,0) and (0,3,0). With no
		/// skinned mesh the bounds center is the root, so InteractOffset is zero and the button is
		/// InteractButtonOffsetY up.
		/// </summary>
		private void CalculateContextInteractorOffsets()
		{
			Bounds bounds = new Bounds();
			if (_animator != null)
			{
				SkinnedMeshRenderer bodyMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
                    if (bodyMeshRenderer != null)
                    {
                        // Encapsulate character meshes to calculate base bounds
                        bounds = bodyMeshRenderer.bounds;
                        Renderer[] renderers = GetComponentsInChildren<Renderer>();
                        foreach (Renderer renderer in renderers)
                        {
                            if (renderer == null || renderer == bodyMeshRenderer 
                                || !renderer.enabled || !renderer.gameObject.activeSelf)
                            {
                                continue;
                            }
                            if (renderer is ParticleSystemRenderer)
                            {
                                continue;
                            }
                            bounds.Encapsulate(renderer.bounds);
                        }
                    }
                    else
                    {
                        // Fallback: just encapsulate the NPC root
                        bounds.center = transform.position;
                    }

                // Interact offset is the center of the bounds
                InteractOffset = bounds.center - transform.position;

                // Button offset is centered on top of bounds
                ButtonOffset = InteractOffset + new Vector3(0, bounds.extents.y + InteractButtonOffsetY, 0);
			}
			else
			{
				// Without an animator, the exclusive flag leaves InteractOffset at its previous
				// value, zero by default, so interaction centres on the object itself.
				ButtonOffset = new Vector3(0, InteractButtonOffsetY, 0);
				if (!MakeInteractAndButtonOffsetsExclusive)
				{
					InteractOffset = ButtonOffset;
				}
			}
		}

		/// <summary>
		/// Recomputes the animator and offsets on every draw so editor changes show at once; cyan
		/// is the interact radius, and magenta, for Interact only, is the button spot.
		/// </summary>
		private void OnDrawGizmos()
		{
			if (Type == DialogueType.Interact 
			    || Type == DialogueType.Popup)
			{
                _animator = GetComponentInChildren<Animator>();
				CalculateContextInteractorOffsets();
				
				Gizmos.color = Color.cyan;
				Gizmos.DrawWireSphere(InteractPosition, InteractDistance);
				if (Type == DialogueType.Interact)
				{
					Gizmos.color = Color.magenta;
					Gizmos.DrawWireSphere(ButtonPosition, 0.2f);
				}
			}
			
			Gizmos.color = Color.white;
		}
	}
}
