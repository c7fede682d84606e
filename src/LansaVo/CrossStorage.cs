using System;
using Akavache;
using LansaVo.Interfaces;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace LansaVo
{
	/// <summary>
	/// Files are stored as byte arrays under "Files." plus the name in LocalMachine, and log
	/// messages under "Log." plus a timestamp. Every write or delete is flushed before returning.
	/// </summary>
	public class CrossStorage : ICrossStorage
	{
		public ICrossStorageSecure Secure { get; set; }

		public ICrossStorageLocalMachine LocalMachine { get; set; }

		public CrossStorage()
		{
			Secure = new CrossStorageSecure();
			LocalMachine = new CrossStorageLocalMachine();
		}

		/// <summary>
		/// Deletes a file.
		/// </summary>
		/// <param name="name">Name of the file.</param>
		public async Task DeleteFile(string name)
		{
			// Flushing right after invalidating means the deletion is persisted when the task
			// completes.
			await LocalMachine.InvalidateObject<byte[]>("Files." + name);
			await LocalMachine.Flush();
		}

		/// <summary>
		/// Checks if a file exists.
		/// </summary>
		/// <returns><c>true</c> if the file exists, <c>false</c> otherwise.</returns>
		/// <param name="name">Name of the file.</param>
		public async Task<bool> FileExists(string name)
		{
			// A file exists exactly when loading it yields non-null bytes, so this agrees with
			// LoadFile.
			return await LocalMachine.GetObject("Files." + name, () => (byte[])null) != null;
		}

		/// <summary>
		/// Persists current storage state to disk.
		/// </summary>
		public async Task Flush()
		{
			await Secure.Flush();
			await LocalMachine.Flush();
		}

		/// <summary>
		/// Asynchronous function that logs a message with the date and time.
		/// </summary>
		/// <param name="message">The message to be logged</param>
		public async Task Log(string message)
		{
			// The key uses the round-trip "O" format of local time, so messages logged in
			// different ticks get distinct keys.
			await LocalMachine.InsertObject($"Log.{DateTime.Now:O}", message);
			await LocalMachine.Flush();
		}

		/// <summary>
		/// Loads a file.
		/// </summary>
		/// <returns>File content, <c>null</c> if it does not exist.</returns>
		/// <param name="name">Name of the file.</param>
		public async Task<byte[]> LoadFile(string name)
		{
			return await LocalMachine.GetObject("Files." + name, () => (byte[])null);
		}

		/// <summary>
		/// Renames a file.
		/// </summary>
		/// <returns>True if the file has been renamed successfully.</returns>
		/// <param name="currentName">Current file name.</param>
		/// <param name="newName">New file name.</param>
		public async Task<bool> RenameFile(string currentName, string newName)
		{
			// A missing source returns false even when both names are equal. Equal names return
			// true without writing. The copy is written before the old key is deleted, so a
			// failure in between leaves both keys, never neither.
			var file = await LoadFile(currentName);

			if (file == null)
				return false;

			if (currentName == newName)
				return true;

			await SaveFile(newName, file);
			await DeleteFile(currentName);

			return true;
		}

		/// <summary>
		/// Saves a file.
		/// </summary>
		/// <param name="name">Name of the file.</param>
		/// <param name="buffer">File contents.</param>
		public async Task SaveFile(string name, byte[] buffer)
		{
			await LocalMachine.InsertObject("Files." + name, buffer);
			await LocalMachine.Flush();
		}

		/// <summary>
		/// Persists current storage state to disk and shuts down all connections to storage backends.
		/// After shutdown it is necessary to re-initialize BlobCache and call CrossStorage again
		/// </summary>
		public void Shutdown()
		{
			// Initializing first lets shutdown run even if the cache was never used. Wait blocks
			// the caller until shutdown finishes.
			BlobCache.EnsureInitialized();
			BlobCache.Shutdown().Wait();
		}

		/// <summary>
		/// Erases all deleted entries, vacuums database and persists current storage state to disk.
		/// </summary>
		public async Task Sync()
		{
			// Vacuum runs before Flush, so the compacted state is the one persisted.
			await Vacuum();
			await Flush();
		}

		/// <summary>
		/// Erases all deleted entries and vacuums database.
		/// </summary>
		public async Task Vacuum()
		{
			await Secure.Vacuum();
			await LocalMachine.Vacuum();
		}

		/// <summary>
		/// Keys come straight from BlobCache.Secure and then BlobCache.LocalMachine, not from the
		/// Secure and LocalMachine properties. A key present in both appears twice.
		/// </summary>
		public async Task<List<string>> GetAllKeys()
		{
			var keys = new List<string>();

			var securedKeys = await BlobCache.Secure.GetAllKeys();
			keys.AddRange(securedKeys);

			var unsecuredKeys = await BlobCache.LocalMachine.GetAllKeys();
			keys.AddRange(unsecuredKeys);

			return keys;
		}
	}
}
