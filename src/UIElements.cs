/*
 * Defines the event payloads that UI elements send through the transform event system, plus a list
 * component that turns directional input into a selection. Each frame while it has focus, UIList
 * reads the directional input and swaps the axes for horizontal lists. DoInput then moves the
 * selection through SetSelection, which wraps or clamps the index and wobbles at the ends. Before
 * a move is kept, the target item gets a UISelectAttemptEvent and may cancel it. DoVisualFeedback
 * applies the scale, colour and highlight changes whenever SelectionIndex differs from
 * _lastSelectionIndex. Update and DoInput rely on ListNavigationLock, which Start creates.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Playful.SuperLucky.UI;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Utilities;

using Playful.Events;
using Playful.Unity.Audio;
using Playful.Unity;
using Playful.Unity.Debug;
using Playful.Unity.Extensions;

using UnityEngine.UI;

/// <summary>
/// Sent when a ui element is selected.
/// </summary>
public class UISelectEvent
{
	public GameObject Target { get; private set; }
	public bool       Selected { get; private set; }
	
	public UISelectEvent(GameObject target, bool selected)
	{
		Target = target;
		Selected = selected;
	}
}

/// <summary>
/// Sent when a ui element is hovered.
/// </summary>
public class UIHoverEvent
{
	public GameObject Target { get; private set; }
	
	public UIHoverEvent(GameObject target)
	{
		Target = target;
	}
}

/// <summary>
/// Sent when somebody clicks on a ui element.
/// </summary>
public class UIClickEvent
{
	public GameObject Target { get; private set; }
	public bool SuppressVisualFeedback { get; private set; }

	public UIClickEvent(GameObject target)
	{
		Target = target;
		SuppressVisualFeedback = false;
	}

	public UIClickEvent(GameObject target, bool suppressVisualFeedback)
	{
		Target = target;
		SuppressVisualFeedback = suppressVisualFeedback;
	}
}

/// <summary>
/// Sent when a UIElement's disabled state is changed.
/// </summary>
public class UIDisabledEvent
{
	public GameObject Target { get; private set; }
	public bool       Disabled { get; private set; }
	
	public UIDisabledEvent(GameObject target, bool disabled)
	{
		Target = target;
		Disabled = disabled;
	}
}

/// <summary>
/// Sent when somebody wants to select a particular ui element.
/// </summary>
public class UISelectAttemptEvent
{
	public GameObject Target { get; private set; }
	public bool Canceled { get; private set; }
	
	public UISelectAttemptEvent(GameObject target)
	{
		Target = target;
	}
	
	/// <summary>
	/// A handler calls this to veto the selection; the list checks Canceled after sending, and then
	/// either never moves or restores the previous index.
	/// </summary>
	public void Cancel()
	{
		Canceled = true;
	}
}

/// <summary>
/// Sent when somebody wants to apply horizontal input to the selected element.
/// </summary>
public class UIAttemptHorizontalInput
{
	public float Input { get; private set; }
	public bool Canceled { get; private set; }

	public UIAttemptHorizontalInput(float input)
	{
		Input = input;
	}

	/// <summary>
	/// Cancelling stops the list from moving columns for this press, although the selected item has
	/// still seen the input.
	/// </summary>
	public void Cancel()
	{
		Canceled = true;
	}
}

/// <summary>
/// UIList.Start calls this once, before null entries are pruned and owners are set, so a subclass
/// can edit ListObjects here; the base version does nothing.
/// </summary>
public class UIListItemRemover : MonoBehaviour
{
	public virtual void RemoveFromList(UIList list) {}
}

public class UIList : Element
{
	public GameObject SelectionIndicator = null;
	public float       SelectionLerpSpeed = 8.0f;
	public Vector3     SelectionHoverOffset = Vector3.back;
	public float       DefaultScale = 1.0f;
	public float       SelectedScale = 1.5f;
	public bool        IsHorizontal = false;
	public bool        wrapInput = true;
	public GameObject  NavBackAction = null;
	public GameObject  TitleObject = null;
	
	public int                    CountPerColumn = 0; // How many items are in each column, used to move column to column.
	public List<GameObject>       ListObjects = new List<GameObject>();
	public int                    SelectionIndex = 0;
	public Color                  SelectedColor = Color.white;
	public Color                  UnselectedColor = Color.black;
	public string                 ColorProperty = "_FaceColor";
	public string                 UnderlayProperty = "_UnderlayColor";
	
	/// <summary>
	/// Created in Start; while it is locked, DoInput and OnUISelectAttempt ignore navigation.
	/// </summary>
	[HideInInspector] public ExistenceLock ListNavigationLock;
	
	public UIWobble  WobbleController = null;
	public float     WobbleMagnitude = 1.0f;
	[SerializeField] protected bool _wobbleEvenIfSelectionUnchanged = false;
	public Vector3   WobbleOnStart = new Vector3(0.0f, 0.0f, 0.0f);

	public float ScrollLerpSpeed = 8.0f;
	public bool  ScrollToCenterObject = false;
	public Transform CenterReference = null;

	public Transform LayoutStart = null;
	public Vector3   LayoutOffset = Vector3.zero;

	[SerializeField] private UIListItemRemover _itemRemover = null;
	
	/// <summary>
	/// Posted only when a move actually changes SelectionIndex.
	/// </summary>
	private string _sfxChangeSelection = "ui_options_menu_select_Play";
	
	/// <summary>
	/// Minimum unscaled seconds between vertical steps; for example, with _lastMove at 10.0 the
	/// next step is allowed after 10.2.
	/// </summary>
	private float _minDelayBetweenMove = 0.20f;
	private float _lastMove = 0.0f;
	/// <summary>
	/// Latches after the first horizontal move so a held stick moves one column only; it is cleared
	/// once the x input's magnitude drops below the threshold.
	/// </summary>
	private bool  _hadHorizontalInput = false;
	/// <summary>
	/// Index whose highlight is currently applied, with -1 meaning none; any mismatch with
	/// SelectionIndex makes DoVisualFeedback reapply the highlight.
	/// </summary>
	protected int _lastSelectionIndex = -1;
	private Camera _uiCamera = null;

	[SerializeField]
	private bool _resetSelectedOnDisable = false;

	/// <summary>
	/// Replaces only the first matching entry and leaves the list unchanged if oldObj is absent,
	/// then re-sends the selected event to whatever now sits at SelectionIndex.
	/// </summary>
	public void SwapListObject(GameObject oldObj, GameObject newObj)
	{
		for (int i = 0; i < ListObjects.Count; i++)
			if (ListObjects[i] == oldObj)
			{
				ListObjects[i] = newObj;
				break;
			}
		RefreshHighlight();
	}
	
	/// <summary>
	/// Places items in LayoutStart's local space at multiples of LayoutOffset; null entries take no
	/// slot, so with an offset of (0,-1,0) the third non-null item lands at local (0,-2,0).
	/// </summary>
	public void DoLayout()
	{
		if (LayoutStart == null)
			return;
		
		Vector3 pos = Vector3.zero;
		for (int i = 0; i < ListObjects.Count; i++)
		{
			GameObject go = ListObjects[i];
			if (go == null)
				continue;
			
			go.transform.position = LayoutStart.TransformPoint(pos);
			go.transform.rotation = LayoutStart.rotation;
			pos += LayoutOffset;
		}
	}

	public void UpdateCameraRect()
	{
		if (_uiCamera == null)
			return;

		GameConfiguration.UpdateCameraRect(_uiCamera);
	}

	protected void Wobble(Vector3 direction)
	{
		if (WobbleController == null)
			return;
		
		WobbleController.Wobble(direction * WobbleMagnitude);
	}
	
	private GameObject GetItem(int index)
	{
		return (index >= 0 && index < ListObjects.Count) ? ListObjects[index] : null;
	}
	
	/// <summary>
	/// Tweens for 0.15 s from the current scale with sine-eased progress, so an interrupted tween
	/// carries on from wherever the item was.
	/// </summary>
	private void TweenTarget(int index, float scale)
	{
		GameObject go = GetItem(index);
		if (go == null)
			return;

		Vector3 initialScale = go.transform.localScale;
		Vector3 targetScale = new Vector3(scale, scale, scale);

		GenericTween.TweenInstance tween = GenericTween.Create(go.transform, delegate(float progress) {
			go.transform.localScale = Vector3.Lerp(initialScale, targetScale, progress);
		}, 0.15f, true);
		tween.ProgressConverter = (GenericTween.TweenProgressConverterCallback)HelperFunctions.CalculateSineLerpProgress;
	}

	/// <summary>
	/// Override this method if you need to implement any sort of fancy selection code.
	/// </summary>
	public virtual void SetSelection(int idx)
	{
		bool looped = false;
		// An out-of-range index either wraps to the other end or is clamped with an edge wobble;
		// for example, with 5 items and wrapping on, -1 becomes 4.
		if (idx < 0)
		{
			if (wrapInput)
			{
				looped = true;
				idx = ListObjects.Count - 1;
			}
			else
			{
				Wobble(IsHorizontal ? Vector3.up : Vector3.right);
				idx = 0;
			}
		}
		else if (idx >= ListObjects.Count)
		{
			if (wrapInput)
			{
				looped = true;
				idx = 0;
			}
			else
			{
				Wobble(-(IsHorizontal ? Vector3.up : Vector3.right));
				idx = ListObjects.Count - 1;
			}
		}

		// A wrapped move wobbles in the direction of the jump; going from index 4 to 0 gives a
		// sign of -1.
		if (looped)
			Wobble((IsHorizontal ? Vector3.up : Vector3.right) * Mathf.Sign(idx - SelectionIndex));
		
		// Visuals are not touched here; DoVisualFeedback picks up the new index on its next call.
		SelectionIndex = idx;
	}
	
	public void SelectObject(GameObject go)
	{
		if (go == null)
			return;
		
		for (int i = 0; i < ListObjects.Count; i++)
		{
			if (ListObjects[i] == go)
			{
				SetSelection(i);
				break;
			}
		}
	}

	/// <summary>
	/// Forces the next DoVisualFeedback to reapply the highlight even if the index is unchanged.
	/// </summary>
	public void ResetLastSelected()
	{
		_lastSelectionIndex = -1;
	}
	
	private void NotifyHighlight(int index, bool state)
	{
		GameObject target = GetItem(index);
		if (target == null)
			return;
		
		target.transform.SendEvent(new UISelectEvent(target, state));
	}
	
	public void RefreshHighlight()
	{
		NotifyHighlight(SelectionIndex, true);
	}
	
	private void OnNavigationLockChanged(bool state)
	{
	}
	
	/// <summary>
	/// Null entries are pruned before the owner loop because that loop dereferences every entry;
	/// the colour loop tolerates nulls through GetInstancedMaterials.
	/// </summary>
	public virtual void Start()
	{
		_uiCamera = HelperFunctions.FindComponentInChildren<Camera>(transform);
		UpdateCameraRect();

		Wobble(WobbleOnStart);

		ListNavigationLock = new ExistenceLock(OnNavigationLockChanged);

		if (_itemRemover != null)
		{
			_itemRemover.RemoveFromList(this);
		}

		for (int i = 0; i < ListObjects.Count; i++)
		{
			SetColor(i, UnselectedColor, SelectedColor, true);
		}

		if (TitleObject != null)
		{
			// Index -1 addresses TitleObject through GetInstancedMaterials.
			SetColor(-1, SelectedColor, UnselectedColor, false);
		}
		
		Events.RegisterEventHandler<UISelectAttemptEvent>(OnUISelectAttempt);

		for (int i = 0; i < ListObjects.Count; i++)
		{
			GameObject item = ListObjects[i];

			if (item == null)
			{
				ListObjects.RemoveAt(i);
				// Steps back so the element that shifted into slot i is checked too.
				i--;
				continue;
			}
		}

		for (int i = 0; i < ListObjects.Count; i++)
		{
			// An item is given a button owner if it has a UIButton, otherwise a slider owner,
			// never both.
			UIButton button = ListObjects[i].GetComponentInChildren<UIButton>();

			if (button != null)
			{
				button.SetListOwner(this);
			}
			else
			{
				UISlider slider = ListObjects[i].GetComponentInChildren<UISlider>();

				if (slider != null)
				{
					slider.SetListOwner(this);
				}
			}
		}
	}

	protected virtual void OnEnable()
	{
		GameHook.SetFullscreenCursorVisibility(this, true);

		GameConfiguration.OnWindowResized += UpdateCameraRect;

		// On re-enable the selection jumps to the first item; if that item was already
		// highlighted, clearing _lastSelectionIndex makes the feedback run again.
		if (_resetSelectedOnDisable)
		{
			SetSelection(0);

			if (_lastSelectionIndex == 0)
				ResetLastSelected();
		}
	}

	private void OnDisable()
	{
		GameHook.SetFullscreenCursorVisibility(this, false);

		GameConfiguration.OnWindowResized -= UpdateCameraRect;
	}
	
	/// <summary>
	/// Acts only on this list's own items while it is focused and unlocked, then runs the feedback
	/// at once, which also fires a click if Forward was pressed this frame.
	/// </summary>
	private void OnUISelectAttempt(UISelectAttemptEvent e)
	{
		if (!ListObjects.Contains(e.Target) ||
		    !GlobalInputManager.HasFocus(this) ||
		    ListNavigationLock.IsLocked)
			return;

		int oldSelectionIndex = SelectionIndex;
		int clickedIndex = ListObjects.IndexOf(e.Target);
		
		SetSelection(clickedIndex);

		if (SelectionIndex != oldSelectionIndex &&
		    !string.IsNullOrEmpty(_sfxChangeSelection))
		{
			PlayfulAudio.PostEvent(_sfxChangeSelection);
		}
		
		DoVisualFeedback();
	}
	
	/// <summary>
	/// Index -1 maps to TitleObject, and any index past the end maps to null.
	/// </summary>
	private InstancedMaterials GetInstancedMaterials(int index)
	{
		if (index < 0)
		{
			if (TitleObject != null)
			{
				return TitleObject.GetComponent<InstancedMaterials>();
			}
			else
			{
				return null;
			}
		}
		else if (index >= ListObjects.Count)
		{
			return null;
		}

		GameObject go = ListObjects[index];
		if (go == null)
			return null;

		return go.GetComponentInChildren<InstancedMaterials>();
	}
	
	/// <summary>
	/// Sets the face colour, then sets the underlay from the alternate colour; with
	/// useHalfAlphaForUnderlay the alpha is scaled by 0.25, so 1.0 becomes 0.25. Nothing happens
	/// when ColorProperty is empty or no InstancedMaterials is found.
	/// </summary>
	protected void SetColor(int index, Color color, Color alternate, bool useHalfAlphaForUnderlay, bool forceInitializeMaterials = false)
	{
		InstancedMaterials mats = GetInstancedMaterials(index);
		if (mats == null)
			return;

		if (string.IsNullOrEmpty(ColorProperty))
			return;
		
		mats.SetColor(ColorProperty, color, forceInitializeMaterials);

		Color underlayColor = alternate;

		if (useHalfAlphaForUnderlay)
		{
			underlayColor.a = alternate.a * 0.25f;
		}

		mats.SetColor(UnderlayProperty, underlayColor, forceInitializeMaterials);
	}

	private void Update()
	{
		if (GlobalFadeController.IsPartiallyFadedOut ||
            (UiLoadingScreen.Instance != null && UiLoadingScreen.Instance.isActiveAndEnabled)) // Ignore navigation while the loading screen is up.
		{
			return;
		}
		
		// Runs on every frame that passes the fade check, whether or not this list has focus.
		ListNavigationLock.CheckLocks();

		if (!GlobalInputManager.HasFocus(this))
			return;
		
		if (NavBackAction)
		{
			if (UIInputManager.Back.WasPressed || UIInputManager.ShowMenu.WasPressed)
			{
				NavBackAction.transform.SendEvent(new UIClickEvent(NavBackAction));
			}
		}
		
		float yInput = 0.0f;
		float xInput = 0.0f;
		
		// Later checks win: Down overrides Up, and Right overrides Left, when both are held.
		if (UIInputManager.Up.IsPressed)
		{
			yInput = 1.0f;
		}
		
		if (UIInputManager.Down.IsPressed)
		{
			yInput = -1.0f;
		}
		
		if (UIInputManager.Left.IsPressed)
		{
			xInput = -1.0f;
		}
		
		if (UIInputManager.Right.IsPressed)
		{
			xInput = 1.0f;
		}
		
		// Horizontal lists rotate the axes: Right becomes yInput -1, a step to the next item, and
		// Up or Down becomes the column axis.
		if (IsHorizontal)
		{
			float xTemp = yInput;
			yInput = -xInput;
			xInput = xTemp;
		}

		DoInput(xInput, yInput);
	}

	protected void DoInput(float xInput, float yInput)
	{
		if (!GlobalInputManager.HasFocus(this) || ListNavigationLock.IsLocked)
			return;
		
		// The threshold is 0.8; a value of exactly 0.8 neither moves nor clears the latch.
		if (Mathf.Abs(xInput) > _inputThreshold)
		{
			bool inputCanaceled = false;
			
			GameObject selectedItem = GetItem(SelectionIndex);
			if (selectedItem != null)
			{
				UIAttemptHorizontalInput attemptEvent = new UIAttemptHorizontalInput(xInput);
				selectedItem.transform.SendEvent(attemptEvent);
				
				if (attemptEvent.Canceled)
				{
					inputCanaceled = true;
				}
			}

			if (!_hadHorizontalInput && !inputCanaceled)
			{
				_hadHorizontalInput = true;
				
				if (CountPerColumn > 0) // If this has a column layout, we'll want to move up and down columns.
				{
					// This compares against unscaled time, the same clock _lastMove is stamped with.
					if (Time.unscaledTime > _lastMove + _minDelayBetweenMove)
					{
						#region Handle Input

						int wasSelected = SelectionIndex;

						// Positive x subtracts CountPerColumn: with 4 per column, index 6 with x=1
						// targets 2, and with x=-1 it targets 10.
						int selectionIndex = SelectionIndex - (System.Math.Sign(xInput) * CountPerColumn);

						// Column moves never wrap; a target outside the list only wobbles.
						if (selectionIndex < 0 || selectionIndex >= ListObjects.Count)
						{
							Wobble((IsHorizontal ? Vector3.right : Vector3.down) * Mathf.Sign(xInput));
						}
						else
						{
							GameObject goItem = GetItem(selectionIndex);

							if (goItem != null)
							{
								UISelectAttemptEvent attemptEvent = new UISelectAttemptEvent(goItem);
								goItem.transform.SendEvent(attemptEvent);
								
								if (attemptEvent.Canceled == false)
								{
									SetSelection(selectionIndex);
									
									if (SelectionIndex != wasSelected &&
									    !string.IsNullOrEmpty(_sfxChangeSelection))
									{
										PlayfulAudio.PostEvent(_sfxChangeSelection);
									}
								}
							}
						}

						#endregion
					}
				}
				else
				{
					// Without a column layout, horizontal input only wobbles.
					Wobble((IsHorizontal ? Vector3.right : Vector3.down) * Mathf.Sign(xInput));
				}
			}
		}
		else if (Mathf.Abs(xInput) < _inputThreshold)
		{
			_hadHorizontalInput = false;
		}
		
		if (Mathf.Abs(yInput) > _inputThreshold &&
			UIBook.IsInstanceTurningOrDoingRoutine == false &&
			Time.unscaledTime > (_lastMove + _minDelayBetweenMove))
		{
			#region Handle Input

			int wasSelected = SelectionIndex;

			// Negative y means down, which is the next index.
			if (yInput < 0)
			{
				SetSelection(SelectionIndex + 1);
			}
			else
			{
				SetSelection(SelectionIndex - 1);
			}

			// The attempt is sent after the move; a cancel restores the old index, so the sound
			// plays only if the new item accepted.
			if (wasSelected != SelectionIndex)
			{
				GameObject goItem = GetItem(SelectionIndex);

				if (goItem != null)
				{
					UISelectAttemptEvent attemptEvent = new UISelectAttemptEvent(goItem);
					goItem.transform.SendEvent(attemptEvent);
					
					if (attemptEvent.Canceled)
					{
						SetSelection(wasSelected);
					}
				}
				
				if (SelectionIndex != wasSelected &&
				    !string.IsNullOrEmpty(_sfxChangeSelection))
				{
					PlayfulAudio.PostEvent(_sfxChangeSelection);
				}
			}
			
			// Stamped even when clamping left the index unchanged, so held input at an edge still
			// waits the delay between wobbles.
			_lastMove = Time.unscaledTime;

			#endregion
		}

		DoVisualFeedback();
	}

	/// <summary>
	/// Applies highlight changes once per index change, sends a click on Forward, and eases the
	/// indicator and list position toward the selection each call; exceptions are logged rather
	/// than rethrown.
	/// </summary>
	private void DoVisualFeedback()
	{
		try
		{
			if (_lastSelectionIndex != SelectionIndex)
				SelectionChangedVisualFeedback(_lastSelectionIndex, SelectionIndex);

			if (SelectionIndex >= 0 &&
				SelectionIndex < ListObjects.Count)
			{
				GameObject goItem = ListObjects[SelectionIndex];
				if (goItem != null)
				{
					if (UIInputManager.Forward.WasPressed)
					{
						goItem.transform.SendEvent(new UIClickEvent(goItem));
					}
					
					if (SelectionIndicator != null &&
					    SelectionIndicator.GetComponent<UISelectionHighlight>() == null)
					{
						Vector3 newPos = goItem.transform.position + (goItem.transform.rotation * SelectionHoverOffset);
						// A frame-based lerp covers SelectionLerpSpeed times the delta of the
						// remaining gap each call; for example, 8 × 0.016 moves about 13% of the
						// way.
						SelectionIndicator.transform.position = Vector3.Lerp(SelectionIndicator.transform.position, newPos, SelectionLerpSpeed * Game.SystemDeltaTime);
					}
					
					if (ScrollToCenterObject && CenterReference != null)
					{
						// dest shifts the whole list by the gap between CenterReference and the
						// item, so the item settles on the reference.
						Vector3 dest = transform.position + CenterReference.position - goItem.transform.position;
						transform.position = Vector3.Lerp(transform.position, dest, ScrollLerpSpeed * Time.deltaTime);
					}
				}
			}
		}
		catch (System.Exception e)
		{
			Debug.LogException(e); // We don't crash just because we couldn't tween.
		}
	}

	public void OnGainedFocus()
	{
		DoVisualFeedback();
	}

	/// <summary>
	/// Removes the highlight and sets the last index to -1, so regaining focus reapplies it through
	/// DoVisualFeedback.
	/// </summary>
	public void OnLostFocused()
	{
		SelectionChangedVisualFeedback(SelectionIndex, -1);
		_lastSelectionIndex = -1;
	}

	/// <summary>
	/// When the indicator has a UISelectionHighlight, it is retargeted here instead of being lerped
	/// in DoVisualFeedback.
	/// </summary>
	protected virtual void SelectionChangedVisualFeedback(int unselectIndex, int selectIndex)
	{
		if (unselectIndex >= 0)
		{
			TweenTarget(unselectIndex, DefaultScale);
			
			SetColor(unselectIndex, UnselectedColor, SelectedColor, true);
			
			NotifyHighlight(unselectIndex, false);
		}
		
		_lastSelectionIndex = selectIndex;
		
		if (selectIndex >= 0)
		{
			TweenTarget(selectIndex, SelectedScale);

			SetColor(selectIndex, SelectedColor, UnselectedColor, false);
			
			NotifyHighlight(selectIndex, true);

			UISelectionHighlight selectionIndicatorHighlight = (SelectionIndicator != null) ? SelectionIndicator.GetComponent<UISelectionHighlight>() : null;
			if (selectionIndicatorHighlight != null)
				selectionIndicatorHighlight.SetTarget(GetItem(selectIndex));
		}
	}
	
	/// <summary>
	/// Logs when the element is not in the list but still destroys it immediately and then re-lays
	/// out the remaining items.
	/// </summary>
	public void DestroyListElementAndLayout(GameObject element)
	{
		if (!ListObjects.Remove(element))
		{
			DebugPlayful.LogErrorFormat("Unable to find object \"{0}\" in UIList", element.name);
		}
		
		DestroyImmediate(element);

		DoLayout();
	}

	/// <summary>
	/// Static, so every UIList shares this threshold.
	/// </summary>
	private static float _inputThreshold = 0.8f;
}
