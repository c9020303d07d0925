namespace Playful.SuperLucky.Storage
{
	/// <summary>
	/// Indicates the initialization state of the disk-writing wrapper class.
	/// </summary>
	public enum InitializationState
	{
		/// <summary>
		/// None is zero, so a fresh, unset state reads as None rather than Error.
		/// </summary>
		None,
		Error,
		Initializing,
		Initialized
	}
}
