/*
 * The direction a stream is opened in: read or write.
 */
namespace Playful.SuperLucky.Storage
{
	public enum StorageMode
	{
		Read,
		Write
	}
}
