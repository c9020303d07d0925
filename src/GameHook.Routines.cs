using System.Collections;
using Playful.Unity.Audio;
using Playful.SuperLucky.Global;
using UnityEngine;

/// <summary>
/// The load and exit routines that GameHook's LoadMetamap, LoadScoreScreen and ExitGame start.
/// </summary>
public partial class GameHook
{
	/// <summary>
	/// Goes to the metamap hub as a hub transition. The transition sound is left out after a game
	/// over, whose screen has already played its own.
	/// </summary>
	IEnumerator DoMetamapLevelLoad(bool fromGameOver) {
		if (!fromGameOver) {
			PlayfulAudio.PostEvent(MetaMapSound);
		}
		yield return LoadNextScene(MetaMapLevel, LoadType.HubTransition);
	}

	/// <summary>
	/// Shows the score screen after a completed level. Every caller lets it lead on by the build order,
	/// so the level to go on to is not used here. The level is left as for a hub, which saves its
	/// completion before the score screen's own records become the active ones.
	/// </summary>
	IEnumerator DoScoreScreenLoad(string nextLevel) {
		yield return LoadNextScene(ScoreScreenLevel, LoadType.HubTransition);
	}

	/// <summary>
	/// Fades out, then quits the application.
	/// </summary>
	IEnumerator ExitRoutine() {
		EventLog.Info("Exiting game");
		yield return GlobalFadeController.RequestFadeOut(this);
		Application.Quit();
	}
}
