/*
 * Button that restarts play by reloading a level and destroying the enclosing pause screen. Only
 * the first click acts; a click during a teleport just plays a refusal sound.
 */
using Playful.Unity.Audio;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using Playful.SuperLucky.DemoSpecial;
using Playful.SuperLucky.Global;
using System;
using UnityEngine;

public class UIRestartLevelOnClick : UIButton
{
	/// <summary>
	/// The level is the active checkpoint level, or the persistent level with an error logged; a
	/// non-empty bootScene config value overrides both. Then the demo is reset if needed, a
	/// "Restart" level end is reported, the level is loaded and checkpoints are cleared.
	/// </summary>
	public static void DoReload()
	{
		string levelName = CheckpointManager.ActiveLevelName;
		if (string.IsNullOrEmpty(levelName))
		{
			DebugPlayful.LogError("No active level set!");
			levelName = GameScenesInterface.PersistentLevelName;
		}
		string bootScene = null;
		if (ConfigUtility.GetValue<string>("bootScene", ref bootScene) && !string.IsNullOrEmpty(bootScene))
		{
			levelName = bootScene;
		}
		if (GameConfiguration.Instance.IsDemo && DemoWrapperController.Instance != null)
		{
			DemoWrapperController.Instance.ResetDemo();
		}
		GameConfiguration.Instance.SendLevelEnd("Restart");
		GameHook.Instance.LoadScene(levelName, GameHook.LoadType.Start);
		CheckpointManager.Clear(null);
	}

	protected override void OnClick()
	{
		if (Game.Teleporting)
		{
			PlayfulAudio.PostEvent("UI_MODE_BUTTON_NOPE", null);
			return;
		}
		// Set once and never cleared, so each button instance restarts only once.
		if (!this._didTheThing)
		{
			this._didTheThing = true;
			base.OnClick();
			UIPauseScreen pauseScreen = HelperFunctions.FindComponentUpwards<UIPauseScreen>(this, false);
			if (pauseScreen)
			{
				UnityEngine.Object.Destroy(pauseScreen.gameObject);
			}
			UIRestartLevelOnClick.DoReload();
		}
	}

	private bool _didTheThing;
}
