namespace Playful.SuperLucky.Records
{
	/// <summary>
	/// Ordered from shortest to longest lifetime: checkpoint, level, then disk.
	/// </summary>
	public enum RecordPermanence
	{
		/// <summary>
		/// Only available for the duration of the checkpoint.
		/// </summary>
		Checkpoint,

		/// <summary>
		/// Only available for the duration of the level.
		/// </summary>
		Level,

		/// <summary>
		/// ...on disk per save slot.
		/// </summary>
		Disk
	}
}
