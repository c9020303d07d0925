/*
 * Request stages, declared in order: Waiting, Reading, then Done.
 */
namespace Playful.Analytics.Internal
{
	public enum RequestState
	{
		Waiting,
		Reading,
		Done
	}
}
