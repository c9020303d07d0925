namespace Playful.SuperLucky.StatTracking
{
	/// <summary>
	/// Used for posting events to track information about game progress/improvements. These events are going to store a stream of events that
	/// would normally spam native APIs, and will instead batch them.
	/// </summary>
	public interface IStatEvent
	{
		/// <summary>
		/// Process here and IStatEventProcessor.Process take each other, so an event and its
		/// processor can dispatch in either direction.
		/// </summary>
		void Process(IStatEventProcessor eventProcessor, string id = "");

		/// <summary>
		/// Enables us to merge events together in the stat tracker.
		/// </summary>
		bool CanMergeWith(IStatEvent statEventToMergeWith);

		/// <summary>
		/// Folds the other event into this one.
		/// </summary>
		void MergeWith(IStatEvent statEventToMergeWith);

		void DebugLog();

		/// <summary>
		/// Determines whether it should persist after death or not. If the stat is supposed to survive dying, returns true.
		/// </summary>
		bool PersistsAfterDeath();
	}
}
