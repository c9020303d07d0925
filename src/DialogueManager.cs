using I2.Loc;
using Playful.SuperLucky.DialogueSystem;
using Playful.SuperLucky.DialogueSystemV2;
using Playful.SuperLucky.Gameplay.Npc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The dialogue box of the scene: the text that speakers write their lines into, the speaker's
/// name and portrait, the continue prompt, and the registries of speakers and actors.
/// </summary>
public class DialogueManager : MonoBehaviour
{
	private const string BloopTrigger = "Bloop";

	public static DialogueManager Instance { get; private set; }

	[SerializeField] private GameObject _dialogueBox;
	[SerializeField] private TMP_Text _dialogueText;
	[SerializeField] private TMP_Text _nameText;
	[SerializeField] private Image _leftPortrait;
	[SerializeField] private Animator _leftPortraitAnimator;
	[SerializeField] private GameObject _continueButton;
	[SerializeField] private NpcSpeakerRegistry _speakerRegistry;
	[SerializeField] private DialogueActorRegistry _actorRegistry;

	private GameObject _currentSpeaker;

	public TMP_Text DialogueText => _dialogueText;
	public NpcSpeakerRegistry SpeakerRegistry => _speakerRegistry;
	public DialogueActorRegistry ActorRegistry => _actorRegistry;

	/// <summary>
	/// True from the moment a speaker shows a line until its conversation ends.
	/// </summary>
	public bool DialogueShown { get; private set; }

	public GameObject CurrentSpeaker => _currentSpeaker;

	public bool IsPlaying()
	{
		return DialogueShown;
	}

	private void Awake()
	{
		Instance = this;
		SetDialoguePlaying(false, null);
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void SetDialoguePlaying(bool playing, GameObject speaker)
	{
		DialogueShown = playing;
		_currentSpeaker = playing ? speaker : null;
		if (_dialogueBox != null)
		{
			_dialogueBox.SetActive(playing);
		}

		if (!playing)
		{
			SetShowContinueButton(false);
		}
	}

	public void SetLeftPortrait(int actorIndex, VoiceProfile.Emotion emotion)
	{
		if (_leftPortrait == null)
		{
			return;
		}

		DialogueActorRegistry.DialogueActor actor = _actorRegistry != null ? _actorRegistry.GetActorByIndex(actorIndex) : null;
		Sprite portrait = actor != null ? actor.GetPortrait(emotion) : null;
		_leftPortrait.sprite = portrait;
		_leftPortrait.gameObject.SetActive(portrait != null);
	}

	/// <summary>
	/// Shows the localized name of the actor, or no name for a speaker without an actor.
	/// </summary>
	public void SetNameTextForIndex(int actorIndex)
	{
		if (_nameText == null)
		{
			return;
		}

		DialogueActorRegistry.DialogueActor actor = _actorRegistry != null ? _actorRegistry.GetActorByIndex(actorIndex) : null;
		_nameText.text = actor != null && !string.IsNullOrEmpty(actor.NameTerm) ? LocalizationManager.GetTranslation(actor.NameTerm) : string.Empty;
	}

	public void BloopLeftPortrait()
	{
		if (_leftPortraitAnimator != null && _leftPortraitAnimator.isActiveAndEnabled)
		{
			_leftPortraitAnimator.SetTrigger(BloopTrigger);
		}
	}

	public void SetShowContinueButton(bool show)
	{
		if (_continueButton != null)
		{
			_continueButton.SetActive(show);
		}
	}
}
