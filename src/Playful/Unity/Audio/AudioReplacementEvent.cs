namespace Playful.Unity.Audio
{
	/// <summary>
	/// Sent before a sound is played so listeners can name a different event to play in its place.
	/// Replacement starts equal to SoundName, so leaving it unchanged means no replacement.
	/// </summary>
	public class AudioReplacementEvent
	{
		public AudioReplacementEvent(string soundName)
		{
			Initialize(soundName);
		}

		public string SoundName { get; private set; }

		public string Replacement;

		public void Initialize(string soundName)
		{
			SoundName = Replacement = soundName;
		}
	}
}
