/*
 * Language button that, when its code differs from the current one, switches localization, saves
 * the code to persistent settings and unloads unused assets.
 */
using System;
using I2.Loc;
using Playful.SuperLucky.Input;
using TMPro;
using Object = UnityEngine.Object;

public class UISwapLanguageOnClick : UIButton
{
	[UnityEngine.HideInInspector]
	public string LanguageCode = null;
	private const float InputLockedTime = 0.5f;

	protected override void OnClick()
	{
		base.OnClick();
		if (LanguageCode != LocalizationManager.CurrentLanguageCode)
		{
			LocalizationManager.SetCurrentLanguageCodeAndForce(LanguageCode);
			PersistentSettings.Instance.LanguageCodeSetting = LanguageCode;
			PersistentSettings.Instance.SetDirty();

			UnityEngine.Resources.UnloadUnusedAssets();

			// Stays registered as an input listener for 0.5 s of unscaled time; OnDisable removes
			// it if the object is disabled sooner.
			GlobalInputManager.AddListener(this);
			this.DelayActionUnscaled(() =>
			                         {
													GlobalInputManager.RemoveListener(this);
			                         },
			                         InputLockedTime);
		}
	}

	private void OnDisable()
	{
		GlobalInputManager.RemoveListener(this);
	}
}
