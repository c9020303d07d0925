/*
 * Keyed save storage contract with callback-based reads, an optional container name on reads and
 * writes, a reported initialization state, and a save lock counter.
 */
using System;
using System.IO;

namespace Playful.SuperLucky.Storage
{
	/// <summary>
	/// Carries true or false to signal whether saving is in progress.
	/// </summary>
	public delegate void SavingStatusChanged(bool saving);

	public interface IStorageManager
	{
		void Read(string key, Action<Stream> callback);

		void Read(string key, string container, Action<Stream> callback);

		void Write(string key, Stream stream);

		void Write(string key, string container, Stream stream);

		InitializationState GetState();

		void Initialize();

		void DeleteSave();

		void Unload();

		event SavingStatusChanged OnSavingStatusChanged;

		void IncrementSaveLock();
		void DecrementSaveLock();
	}
}
