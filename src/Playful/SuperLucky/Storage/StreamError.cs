/*
 * Stream outcome: no error, data that does not exist, or a generic failure.
 */
namespace Playful.SuperLucky.Storage
{
	public enum StreamError
	{
		None,
		DoesNotExist,
		GenericError
	}
}
