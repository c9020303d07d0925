using System.IO;

namespace Playful.SuperLucky.Storage
{
	public interface IStreamHandler
	{
		Stream GetStream();
		StreamError GetStreamError(); //why? because might be the brand new save and we don't error when it isn't found.
		InitializationState GetStreamState();
		/// <summary>
		/// A handler is either reading or writing, as given by StorageMode.
		/// </summary>
		StorageMode GetMode();
		void NotifyUsed();
	}
}
