/*
 * A selectable menu button for one game mode that shows one of three visual states (locked,
 * unlocked, complete) by switching icons, content objects and its label. The state is either
 * assigned directly through ModeState or staged in NextState and applied by the
 * DoStateEffectRoutine coroutine, which plays unlock or completion animations and sounds before
 * committing it. Every real change of ModeState refreshes the visuals through OnStateChanged and
 * then broadcasts a StateChangedEvent. Start subscribes to select, click and select-attempt
 * events, builds content from prefabs, applies the initial visuals and syncs the highlight. A
 * click on an unlocked or complete button sets the active mode and asks the owning book to play.
 */
using System;
using System.Collections;
using Playful.Unity.Audio;
using UnityEngine;
using TMPro;
using Playful.SuperLucky.UI;
using System.Collections.Generic;
using Playful.Events;

public class UIGameModeButton : Element
{
	/// <summary>
	/// Invalid is the starting value of both NextState and the backing state; IsValid treats only
	/// Unlocked and Complete as playable.
	/// </summary>
	public enum State
	{
		Invalid,
		Locked,
		Unlocked,
		Complete
	}

	/// <summary>
	/// The ModeState setter builds this before it overwrites the backing field, so PreviousState
	/// really holds the old value; it is sent only after the visuals are refreshed.
	/// </summary>
	public class StateChangedEvent
	{
		public StateChangedEvent (State oldState, State newState, UIGameModeButton button)
		{
			PreviousState = oldState;
			NewState = newState;
			Button = button;
		}

		public State PreviousState { get; private set; }

		public State NewState { get; private set; }

		public UIGameModeButton Button { get; private set; }
	}

	/// <summary>
	/// Sent by the completion routine at the moment the normal content pops back in after the
	/// progress view.
	/// </summary>
	public class ContentBloopingInEvent
	{
		public ContentBloopingInEvent (UIGameModeButton button)
		{
			Button = button;
		}

		public UIGameModeButton Button { get; private set; }
	}

	public bool CanBePooled { get; set; }

	public TextMeshPro TextMesh = null;
	public GameObject LockedIcon = null;
	public GameObject UnlockedIcon = null;
	public GameObject CompleteIcon = null;
	public GameObject ContentAnchor = null;
	public GameObject BloopAnchor = null;
	public GameObject IconAnchor = null;

	public float IconEffectScale = 1.5f;
	public float IconScaleDuration = 0.35f;

	/// <summary>
	/// Wait lengths in seconds for DoStateEffectRoutine: with the defaults, completion waits 0.5 s
	/// after the check impact and 2 s (LongBeat times two) after the effect.
	/// </summary>
	public float LongBeat = 1f;
	public float HalfBeat = 0.5f;

	public string CompleteEffect;

	/// <summary>
	/// Renderers whose shared material ReplaceMedalMaterials swaps out.
	/// </summary>
	public List<Renderer> RenderersToReplaceForTimeTrialMedal;

	public Animator CheckmarkAnimator;
	public GameObject CheckmarkAnimatorRoot;
	public Animator LockAnimator;
	public GameObject CheckmarkIcon = null;
	public Transform IconEffectTransform = null;
	public GameObject Highlight = null;
	public GameObject ContentPrefab = null;
	public GameObject LockedContentPrefab = null;
	public GameObject ProgressPrefab = null;
	[NonSerialized]
	public string ModeID;
	/// <summary>
	/// Staged target state: DoStateEffectRoutine copies it into ModeState. OnSelectAttemptEvent
	/// checks this instead of ModeState, so a button staged to unlock can already be selected while
	/// its animation is still playing.
	/// </summary>
	public State NextState = State.Invalid;
	public UIBook Book = null; //Set when instantiated in UIBook

	public bool Highlighted { get { return _highlight; } }

	/// <summary>
	/// Hides or shows the current icon and its anchor at once; OnStateChanged also honours the flag
	/// when it picks icons, and the completion routine uses it to bloop the complete icon out.
	/// </summary>
	public bool HideIcon
	{
		get { return _hideIcon; }
		set 
		{ 	
			_hideIcon = value; 
			if(_activeIcon != null)
			{
				_activeIcon.SetActive(!_hideIcon);
			}
			if(IconAnchor != null)
			{
				IconAnchor.SetActive(!_hideIcon);
			}
		}
	}

	/// <summary>
	/// True while DoStateEffectRoutine runs past its null check; it stays false when
	/// IconEffectTransform is missing, because the routine then exits at once.
	/// </summary>
	public bool DoingRoutine { get; private set; }

	public GameObject ContentObject { get; private set; }

	public GameObject ProgressObject { get; private set; }

	public GameObject LockedContentObject { get; private set; }

	/// <summary>
	/// The icon that matches ModeState, chosen in OnStateChanged, so that HideIcon toggles the
	/// right object.
	/// </summary>
	GameObject _activeIcon = null;
	bool _highlight = false;
	bool _hideIcon = false;
	State _modeState = State.Invalid;

	/// <summary>
	/// Cleared before each lock or checkmark animation and set by Become2D; the routine waits on it
	/// for at most 2 seconds.
	/// </summary>
	private bool _receivedBecome2D = false;

	/// <summary>
	/// Assigns sharedMaterial rather than material, so no per-renderer copies are made; null
	/// entries are skipped, and a null material or an empty list changes nothing.
	/// </summary>
	public void ReplaceMedalMaterials(Material mat)
	{
		if(mat == null || RenderersToReplaceForTimeTrialMedal == null || RenderersToReplaceForTimeTrialMedal.Count == 0)
		{
			return;
		}
		
		for(int i = 0; i < RenderersToReplaceForTimeTrialMedal.Count; i++)
		{
			Renderer r = RenderersToReplaceForTimeTrialMedal[i];
			if(r == null){ continue; }
			r.sharedMaterial = mat;
		}
	}

	/// <summary>
	/// Signal that ends the animation waits in DoStateEffectRoutine early.
	/// </summary>
	void Become2D()
	{
		_receivedBecome2D = true;
	}

	/// <summary>
	/// Selects this button through the nearest UIList above it; does nothing when there is none.
	/// </summary>
	void SelectMe()
	{
		UIList parentList = HelperFunctions.FindComponentUpwards<UIList>(this, false);

		if (parentList != null)
		{
			parentList.SelectObject(gameObject);
		}
	}

	/// <summary>
	/// When NextState is Unlocked, it plays the lock flip, waits for Become2D or 2 s, waits
	/// HalfBeat, then swaps the locked icon for the unlocked one. It then commits NextState, which
	/// reruns OnStateChanged. For Complete it shows the progress view, plays the checkmark, impact,
	/// effect and content swap. With the defaults and no Become2D wait, completion takes 0.5 + 2 +
	/// 0.5 + 0.5 = 3.5 s, plus 0.5 s if HideIcon is set.
	/// </summary>
	public IEnumerator DoStateEffectRoutine ()
	{
		if(IconEffectTransform == null)
		{
			yield break;
		}

		DoingRoutine = true;

		//Wait for special case; will do reward routine, unlock and book play transition
		if(NextState == State.Unlocked)
		{
			//Do the flip and underscore to telegraph the unlock
			if(LockAnimator != null)
			{
				// Reset before firing the trigger, so a Become2D left over from an earlier
				// animation cannot skip this wait.
				_receivedBecome2D = false;
				LockAnimator.SetTrigger("Action");

				PlayfulAudio.PostEvent("UI_Mode_Unlock_Begin");

				// Deadline that lets the routine go on even if Become2D never arrives.
				float cancelTime = Time.time + 2f;
				
				while(!_receivedBecome2D && Time.time < cancelTime)
				{
					yield return null;
				}

				yield return new WaitForSeconds(HalfBeat);

				PlayfulAudio.PostEvent("UI_Mode_Unlock_End");
			}

			AnimationBloop.DoBloop(LockedIcon, AnimationBloop.BloopMode.Despawn);

			if(UnlockedIcon != null)
			{
				UnlockedIcon.SetActive(true);

				AnimationBloop.DoBloop(UnlockedIcon, AnimationBloop.BloopMode.SpawnSpringy);
				PlayfulAudio.PostEvent("UI_Mode_Unlocked_Icon_Bloop_In");
			}
		}

		//Update now that our last effect has played
		ModeState = NextState;

		//Handle over effects after the opening bloop cinematic
		if(ModeState == State.Unlocked)
		{
			PlayfulAudio.PostEvent("UI_Mode_Unlock_Content_Bloop_In");
		}
		else if(ModeState == State.Complete)
		{
			//Immediately switch since the complete event likely came from level completion
			if(ContentObject != null && ProgressObject != null)
			{
				// OnStateChanged has just shown the content for Complete; this overrides it with
				// the progress view until the swap further down.
				ContentObject.SetActive(false);
				ProgressObject.SetActive(true);
			}

			if(CheckmarkAnimator != null)
			{
				if (CheckmarkIcon != null)
				{
					CheckmarkIcon.SetActive(false);
				}

				// Same reset as for the lock flip, so the wait below only ends on a fresh
				// Become2D.
				_receivedBecome2D = false;

				if(CheckmarkAnimatorRoot != null)
				{
					// OnStateChanged hides this root on every state change, so it has to be turned
					// back on here for the checkmark animation.
					CheckmarkAnimatorRoot.SetActive(true);
				}

				CheckmarkAnimator.SetTrigger("Action");
				PlayfulAudio.PostEvent("UI_Mode_Complete_Check_Begin");
				
				float cancelTime = Time.time + 2f;
				
				while(!_receivedBecome2D && Time.time < cancelTime)
				{
					yield return null;
				}
				
				PlayfulAudio.PostEvent("UI_Mode_Complete_Check_End");

				if(CheckmarkAnimatorRoot != null)
				{
					CheckmarkAnimatorRoot.SetActive(false);
				}
				
				if (CheckmarkIcon != null)
				{
					CheckmarkIcon.SetActive(true);
				}
			}

			PlayfulAudio.PostEvent("UI_Mode_Complete_Check_Impact");
			AnimationBloop.DoBloop(CompleteIcon, AnimationBloop.BloopMode.BloopVertical);
			yield return new WaitForSeconds(HalfBeat);

			EffectUtil.PlayEffect(transform, CompleteEffect, false);
			PlayfulAudio.PostEvent("UI_Mode_Complete_Effect");
			yield return new WaitForSeconds(LongBeat * 2f);	//Wait for reward routine in book

			// Despawns the content anchor, swaps progress back to content, then spawns it again,
			// each step followed by HalfBeat.
			if (ContentObject != null && ProgressObject != null)
			{
				PlayfulAudio.PostEvent("UI_Mode_Old_Content_Bloop_Out");
				AnimationBloop.DoBloop(ContentAnchor, AnimationBloop.BloopMode.Despawn);
				yield return new WaitForSeconds(HalfBeat);

				ContentObject.SetActive(true);
				ProgressObject.SetActive(false);

				PlayfulAudio.PostEvent("UI_Mode_New_Content_Bloop_In");
				AnimationBloop.DoBloop(ContentAnchor, AnimationBloop.BloopMode.SpawnFast);

				Events.SendEvent(new ContentBloopingInEvent(this));

				yield return new WaitForSeconds(HalfBeat);
			}

			// The icon is already hidden by OnStateChanged when HideIcon is set; this bloop and
			// the anchor shutdown run only in that case.
			if(HideIcon)
			{
				AnimationBloop.DoBloop(CompleteIcon, AnimationBloop.BloopMode.Despawn);
				yield return new WaitForSeconds(HalfBeat);

				if(IconAnchor != null)
				{
					IconAnchor.SetActive(false);
				}
			}
		}

		// Reached only if the coroutine runs to the end; the early exit at the top never sets the
		// flag.
		DoingRoutine = false;
	}

	/// <summary>
	/// Assigning the current value does nothing, so there is no event and no visual refresh; Start
	/// therefore calls OnStateChanged directly to show the initial state.
	/// </summary>
	public State ModeState
	{
		get
		{
			return _modeState;
		}
		set
		{
			if (_modeState != value)
			{
				StateChangedEvent changedEvent = new StateChangedEvent(_modeState, value, this);
				_modeState = value;

				OnStateChanged();

				Events.SendEvent(changedEvent);
			}
		}
	}

	/// <summary>
	/// Returns null when there is no TextMesh; in that case the setter is ignored.
	/// </summary>
	public string Text
	{
		get
		{
			return TextMesh != null ? TextMesh.text : null;
		}
		set
		{
			if (TextMesh != null)
			{
				TextMesh.text = value;
			}
		}
	}

	public string UnlockedText { get; set; }

	public string LockedText { get; set; }

	public bool IsValid
	{
		get
		{
			return ModeState == State.Unlocked || ModeState == State.Complete;
		}
	}

	/// <summary>
	/// Locked shows the locked icon and locked content. Unlocked shows the progress object, or the
	/// content when there is no progress object. Complete shows the content and hides the progress
	/// object. Invalid turns everything off and clears the text.
	/// </summary>
	void OnStateChanged()
	{
		if (LockedIcon != null)
		{
			LockedIcon.SetActive(ModeState == State.Locked && !_hideIcon);
		}

		if (UnlockedIcon != null)
		{
			UnlockedIcon.SetActive(ModeState == State.Unlocked && !_hideIcon);
		}

		if (CompleteIcon != null)
		{
			CompleteIcon.SetActive(ModeState == State.Complete && !_hideIcon);
		}

		// Hidden on every state change; only the completion routine shows it, and only while the
		// checkmark animation plays.
		if (CheckmarkAnimatorRoot != null)
		{
			CheckmarkAnimatorRoot.SetActive(false);
		}

		//If we don't have a progress object, we don't have a complete variant and we should always show the unlocked view
		if(ProgressObject != null)
		{
			ProgressObject.SetActive(ModeState == State.Unlocked);
		}

		if(ContentObject != null)
		{
			ContentObject.SetActive((ModeState == State.Unlocked && ProgressObject == null) || ModeState == State.Complete);
		}

		if(LockedContentObject != null)
		{
			LockedContentObject.SetActive(ModeState == State.Locked);
		}

		switch(ModeState)
		{
		case State.Locked:
			_activeIcon = LockedIcon;
			break;

		case State.Unlocked:
			_activeIcon = UnlockedIcon;
			break;

		case State.Complete:
			_activeIcon = CompleteIcon;
			break;

		default:
			_activeIcon = null;
			break;
		}

		// Locked buttons show LockedText and both playable states share UnlockedText; when a text
		// is null, the label becomes null.
		if (ModeState == State.Locked)
		{
			Text = LockedText;
		}
		else if (ModeState == State.Unlocked || ModeState == State.Complete)
		{
			Text = UnlockedText;
		}
		else
		{
			Text = string.Empty;
		}
	}

	/// <summary>
	/// Ignored while UIBook reports it is turning or running a routine; without a Book, only the
	/// active mode is set.
	/// </summary>
	public void OnClick()
	{
		//Check if we're valid before setting the mode
		if (IsValid && !UIBook.IsInstanceTurningOrDoingRoutine)
		{
			Game.Instance.SetActiveMode(ModeID);

			if(Book != null)
			{
				Book.PlayLevel();
			}
		}
	}

	/// <summary>
	/// Can be called more than once: it creates only the objects that are still missing and whose
	/// prefab is set. Each one is placed under ContentAnchor, or under this button if there is no
	/// anchor. SetParent with false keeps the prefab's local position, rotation and scale.
	/// </summary>
	public void EnsureContentObject()
	{
		if (ContentObject == null && ContentPrefab != null)
		{
			GameObject contentGameObject = Instantiate(ContentPrefab, Vector3.zero, Quaternion.identity);
			Transform parent = ContentAnchor != null ? ContentAnchor.transform : transform;

			contentGameObject.transform.SetParent(parent, false);

			ContentObject = contentGameObject;
		}

		if(LockedContentObject == null && LockedContentPrefab != null)
		{
			GameObject contentGameObject = Instantiate(LockedContentPrefab, Vector3.zero, Quaternion.identity);
			Transform parent = ContentAnchor != null ? ContentAnchor.transform : transform;
			
			contentGameObject.transform.SetParent(parent, false);
			
			LockedContentObject = contentGameObject;
		}

		if (ProgressObject == null && ProgressPrefab != null)
		{
			GameObject progressGameObject = Instantiate(ProgressPrefab, Vector3.zero, Quaternion.identity);
			Transform parent = ContentAnchor != null ? ContentAnchor.transform : transform;

			progressGameObject.transform.SetParent(parent, false);

			ProgressObject = progressGameObject;
		}
	}

	/// <summary>
	/// A button whose ModeID equals normal, ignoring case, also tells the root object that its
	/// selection changed.
	/// </summary>
	public void OnHighlightChanged(bool value)
	{
		_highlight = value;

		if (Highlight != null)
		{
			Highlight.SetActive(value);
		}

		if (string.Equals(ModeID, "normal", StringComparison.OrdinalIgnoreCase))
		{
			transform.root.SendEvent(new UINormalModeContent.NormalButtonSelectedEvent(value));
		}
	}

	void OnHighlightChangedEvent(UISelectEvent e)
	{
		OnHighlightChanged(e.Selected);
	}

	/// <summary>
	/// Cancels the selection unless NextState is Unlocked or Complete, which includes Invalid. It
	/// then plays the refusal animation and sound, resets the bloop, and pulses it 0.1 s later.
	/// </summary>
	private void OnSelectAttemptEvent(UISelectAttemptEvent e)
	{
		if(NextState != State.Unlocked && NextState != State.Complete)
		{
			e.Cancel();

			if(LockAnimator != null)
			{
				LockAnimator.SetTrigger("Nope");
			}

			//Play sound
			PlayfulAudio.PostEvent("UI_Mode_Button_Nope");
			
			AnimationBloop.DoBloop(BloopAnchor, AnimationBloop.BloopMode.None);

			HelperFunctions.DelayAction(this, () => 
			{
				AnimationBloop.DoBloop(BloopAnchor, AnimationBloop.BloopMode.Pulse);
			}, 0.1f);
		}
	}

	/// <summary>
	/// Order matters: content objects must exist before OnStateChanged toggles them, and the
	/// highlight is read last from the stored highlight state.
	/// </summary>
	void Start()
	{
		Events.RegisterEventHandler<UISelectEvent>(OnHighlightChangedEvent);
		Events.RegisterEventHandler<UIClickEvent>(e => { OnClick(); });
		Events.RegisterEventHandler<UISelectAttemptEvent>(OnSelectAttemptEvent);

		EnsureContentObject();
		OnStateChanged();

		_highlight = UIStoreHighlightChanged.IsObjectHighlighted(gameObject);
		OnHighlightChanged(_highlight);
	}
}
