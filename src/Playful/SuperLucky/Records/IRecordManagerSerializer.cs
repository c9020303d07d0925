using System;

namespace Playful.SuperLucky.Records
{
	/// <summary>
	/// Encapsulation/abstraction of the native serialization behaviors to be used by checkpoints.
	/// </summary>
	public interface IRecordManagerSerializer
	{
		/// <summary>
		/// Read reports a StreamError through onComplete; Write is void and gives no result.
		/// </summary>
		void Read(RecordManager toRead, string destinationBucket, Action<Storage.StreamError> onComplete);
		void Write(RecordManager toWrite, string sourceBucket);
	}
}
