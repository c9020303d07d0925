using Playful.SuperLucky.Config;
using Playful.SuperLucky.Global;
using Playful.Unity.Events;

namespace Playful.Unity.Audio
{
	/// <summary>
	/// In underwater levels, a sound that has an underwater variant (its name followed by
	/// UnderwaterSuffix) plays that variant instead. Checked after every level load.
	/// </summary>
	public static class UnderwaterAudioReplacement
	{
		public const string UnderwaterSuffix = "_underwater";

		private static bool _listening;

		public static void AfterLevelLoad()
		{
			bool underwater = GameConfiguration.Instance != null
				&& GameConfiguration.Instance.ActiveLevelSettings != null
				&& GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.Underwater;
			if (underwater == _listening)
			{
				return;
			}

			_listening = underwater;
			if (underwater)
			{
				GlobalEvents.Node.RegisterEventHandler<AudioReplacementEvent>(OnAudioReplacement);
			}
			else
			{
				GlobalEvents.Node.RemoveEventHandler<AudioReplacementEvent>(OnAudioReplacement);
			}
		}

		private static void OnAudioReplacement(AudioReplacementEvent e)
		{
			string underwaterName = e.Replacement + UnderwaterSuffix;
			if (PlayfulAudio.IsAudioEvent(underwaterName))
			{
				e.Replacement = underwaterName;
			}
		}
	}
}
