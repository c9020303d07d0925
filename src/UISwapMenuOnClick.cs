/*
 * Resume-style button that spawns a replacement menu prefab, offset from this button, and then
 * runs the base close behaviour. Awake picks the demo prefab in demo builds when one is assigned.
 * While the button has focus, select attempts reset both world previewers to their default.
 */
using System;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Ui;
using UnityEngine;

public class UISwapMenuOnClick : UIResumeOnClick
{
	private void Awake()
	{
		// Cleared because another menu follows, so this button does not count as resuming.
		this.HideCursorWhenResuming = false;
		this._prefabToSwap = this.PrefabToSwap;
		if (GameConfiguration.Instance.IsDemo && this.DemoPrefabToSwap != null)
		{
			this._prefabToSwap = this.DemoPrefabToSwap;
		}
	}

	protected override void Start()
	{
		base.Start();
		Events.RegisterEventHandler<UISelectAttemptEvent>(new Action<UISelectAttemptEvent>(this.OnSelectAttemptEvent));
	}

	private void OnSelectAttemptEvent(UISelectAttemptEvent e)
	{
		if (!GlobalInputManager.HasFocus(this))
		{
			return;
		}
		if (this._rightPreviewGameObjectReference != null)
		{
			this._rightPreviewGameObjectReference.ChangeToDefault();
		}
		if (this._leftPreviewGameObjectReference != null)
		{
			this._leftPreviewGameObjectReference.ChangeToDefault();
		}
	}

	protected override void OnClick()
	{
		// Once the base latch is set, no further prefab is spawned.
		if (this._didTheThing)
		{
			return;
		}
		// The guard tests PrefabToSwap, but the object spawned is _prefabToSwap, which Awake may
		// have replaced with the demo prefab.
		if (this.PrefabToSwap != null)
		{
			GameObject newMenu = UnityEngine.Object.Instantiate<GameObject>(this._prefabToSwap, base.transform.position + this.PositionOffset, Quaternion.identity);
			// Only when this button also removes its own menu does the new pause screen get
			// EnableOnEffect(false).
			if (newMenu != null && this.ObjectToDestroy != null)
			{
				UIPauseScreen pauseScreen = newMenu.GetComponent<UIPauseScreen>();
				if (pauseScreen != null)
				{
					pauseScreen.EnableOnEffect(false);
				}
			}
		}
		// The base class then latches and closes or toggles the old menu.
		base.OnClick();
	}

	public GameObject PrefabToSwap;

	public GameObject DemoPrefabToSwap;

	public Vector3 PositionOffset;

	public bool SwapsInMetabook;

	[Header("World Previewer")]
	[SerializeField]
	private UIWorldPreviewer _rightPreviewGameObjectReference;

	[SerializeField]
	private UIWorldPreviewer _leftPreviewGameObjectReference;

	private GameObject _prefabToSwap;
}
