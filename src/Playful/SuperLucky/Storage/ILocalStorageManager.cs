/*
 * Local storage contract in which reads return a Stream synchronously and writes are asynchronous.
 */
using System.IO;

namespace Playful.SuperLucky.Storage
{
	public interface ILocalStorageManager
	{
		Stream ReadLocalSynchronous(string localPath);

		void WriteLocalAsync(string localPath, Stream toWrite);
	}
}
