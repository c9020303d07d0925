namespace Playful.SuperLucky.StatTracking
{
	/// <summary>
	/// The processor might spam an API with a number of smaller requests, or it might batch the stat events. The processor is essentially the concrete class that decides what to do with
	/// the event. By default, it is the native API system. For now, it's also the business logic directly interfacing with native APIs. The subscriber is not supposed to care what we do.
	/// </summary>
	public interface IStatEventProcessor
	{
		/// <summary>
		/// Mirrors IStatEvent.Process with the same optional id, letting either side start the
		/// dispatch.
		/// </summary>
		void Process(IStatEvent statEvent, string id = "");
	}
}
