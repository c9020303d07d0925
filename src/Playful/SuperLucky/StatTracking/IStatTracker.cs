namespace Playful.SuperLucky.StatTracking
{
	public interface IStatTracker
	{
		void PostStatEvent(IStatEvent statEvent);
		/// <summary>
		/// Unlike PostStatEvent, this takes an id, matching the id parameter of the processors.
		/// </summary>
		void ForcePostStatEvent(IStatEvent statEvent, string id = "");

		/// <summary>
		/// Used to "ask for" information about the status of a particular stat. This is not instant, but by default (in the native stat system) happens very quickly.
		/// </summary>
		float GetStatValue(string statName, bool diskStat = false);
		/// <summary>
		/// Takes a single key with no disk flag, unlike GetStatValue.
		/// </summary>
		float GetStatValueAnywhere(string key);

		/// <summary>
		/// Reset all job stat events to the last time the game was saved. For now, this doesn't telegraph whether a game has been fully saved.
		/// </summary>
		void ResetToLastSave();
		void TriggerFlush();

		/// <summary>
		/// Well-formed processors will check any posted stats to see if they match their specific processing logic, so if posting a generic stat
		/// you don't need to do too much, but in special cases (such as XpNative), it will encode the tracked information differently.
		/// </summary>
		void RegisterImmediateProcessor<T>(IStatEventProcessor eventProcessor);

		/// <summary>
		/// Lifecycle hooks for checkpoint, level and life events; IStatEvent.PersistsAfterDeath
		/// marks what should survive a lost life.
		/// </summary>
		void OnFinishedCheckpoint();
		void OnFinishedLevel();
		void OnLifeLost();
		void OnAllLivesLost();
	}
}
