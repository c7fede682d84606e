using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using LansaVo.Interfaces;

namespace LansaVo
{
	/// <summary>
	/// Storage over one Akavache blob cache; a missing key reads as the caller's default value.
	/// </summary>
	public abstract class CrossStorageBlobCache
	{
		/// <summary>
		/// Each subclass picks the Akavache cache; every shared method below goes to that one
		/// cache.
		/// </summary>
		protected abstract IBlobCache Cache { get; }

		public async Task Flush()
		{
			await Cache.Flush();
		}

		/// <summary>
		/// Only KeyNotFoundException, which Akavache throws for a missing key, yields the default;
		/// defaultValue is called only then, and other errors propagate.
		/// </summary>
		public async Task<T> GetObject<T>(string key, Func<T> defaultValue)
		{
			try
			{
				return await Cache.GetObject<T>(key);
			}
			catch (KeyNotFoundException)
			{
				return defaultValue();
			}
		}

		/// <summary>
		/// A null absoluteExpiration stores the entry with no expiry.
		/// </summary>
		public async Task InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null)
		{
			await Cache.InsertObject(key, value, absoluteExpiration);
		}

		public async Task InvalidateObject<T>(string key)
		{
			await Cache.InvalidateObject<T>(key);
		}

		public async Task Vacuum()
		{
			await Cache.Vacuum();
		}
	}

	public class CrossStorageSecure : CrossStorageBlobCache, ICrossStorageSecure
	{
		protected override IBlobCache Cache => BlobCache.Secure;

		/// <summary>
		/// Reads key; when it is missing, moves the value kept under oldKey to key and notes the app version that migrated it.
		/// </summary>
		public async Task<T> GetObjectAndMigrate<T>(string key, string oldKey, string migratedAppVersion, Func<T> defaultValue)
		{
			try
			{
				return await Cache.GetObject<T>(key);
			}
			catch (KeyNotFoundException)
			{
			}

			// Order matters: the value goes under key before oldKey is invalidated, so a failure
			// partway never loses it; the next call finds key or still finds oldKey.
			try
			{
				var value = await Cache.GetObject<T>(oldKey);

				await InsertObject(key, value);
				await InsertObject(key + ".MigratedAppVersion", migratedAppVersion);
				await InvalidateObject<T>(oldKey);

				return value;
			}
			catch (KeyNotFoundException)
			{
				// Neither key exists; nothing is written, so the default is not persisted.
				return defaultValue();
			}
		}
	}

	public class CrossStorageLocalMachine : CrossStorageBlobCache, ICrossStorageLocalMachine
	{
		protected override IBlobCache Cache => BlobCache.LocalMachine;

		/// <summary>
		/// Bytes are cached under the url; alwaysFetch bypasses a cached copy.
		/// </summary>
		public async Task<byte[]> DownloadUrl(string url, bool alwaysFetch = false, DateTimeOffset? absoluteExpiration = null)
		{
			return await Cache.DownloadUrl(url, null, alwaysFetch, absoluteExpiration);
		}
	}
}
