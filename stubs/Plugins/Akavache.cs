// Stand-in for Akavache (classic BlobCache API): BlobCache.Secure and BlobCache.LocalMachine kept as one file per key under FileSystem.AppDataDirectory.
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace Akavache
{
	public static class Registrations
	{
		public static void Start(string applicationName)
		{
			BlobCache.ApplicationName = applicationName;
		}
	}

	public static class BlobCache
	{
		static readonly object _gate = new object();
		static IBlobCache _secure, _localMachine;

		public static string ApplicationName { get; set; }

		/// <summary>
		/// Entries are written to disk as plain bytes with no encryption, unlike Akavache's Secure
		/// cache, which encrypts what it stores.
		/// </summary>
		public static IBlobCache Secure
		{
			get { lock (_gate) return _secure ??= new FileBlobCache("Secure"); }
			set { lock (_gate) _secure = value; }
		}

		public static IBlobCache LocalMachine
		{
			get { lock (_gate) return _localMachine ??= new FileBlobCache("LocalMachine"); }
			set { lock (_gate) _localMachine = value; }
		}

		public static void EnsureInitialized()
		{
			_ = Secure;
			_ = LocalMachine;
		}

		/// <summary>Completes when both caches have finished their work; the next use opens them anew.</summary>
		public static IObservable<Unit> Shutdown()
		{
			IBlobCache secure, localMachine;
			lock (_gate)
			{
				(secure, localMachine) = (_secure, _localMachine);
				_secure = _localMachine = null;
			}
			return new[] { secure, localMachine }.Where(c => c != null).Select(c => c.Flush()).Merge().DefaultIfEmpty(Unit.Default).LastAsync();
		}
	}

	public interface IBlobCache
	{
		IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null);

		/// <summary>Fails with KeyNotFoundException when the key is missing or expired.</summary>
		IObservable<byte[]> Get(string key);

		IObservable<IEnumerable<string>> GetAllKeys();

		IObservable<Unit> Invalidate(string key);

		/// <summary>Completes once every operation started before it is on disk.</summary>
		IObservable<Unit> Flush();

		/// <summary>Removes the expired entries.</summary>
		IObservable<Unit> Vacuum();
	}

	/// <summary>One file per key, named by the key's hash: a JSON header line (key, expiry), then the data. Operations run in call order off the caller's thread.</summary>
	public class FileBlobCache : IBlobCache
	{
		readonly string _folder;
		readonly object _gate = new object();
		Task _last = Task.CompletedTask;

		public FileBlobCache(string name)
		{
			_folder = Path.Combine(FileSystem.AppDataDirectory, "BlobCache", name);
		}

		IObservable<T> Run<T>(Func<T> work)
		{
			lock (_gate)
			{
				var task = _last.ContinueWith(_ =>
				{
					Directory.CreateDirectory(_folder);
					return work();
				}, TaskScheduler.Default);
				_last = task;
				return task.ToObservable();
			}
		}

		string FileOf(string key) => Path.Combine(_folder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))));

		static (Header, byte[]) Read(string file)
		{
			var bytes = File.ReadAllBytes(file);
			int newline = Array.IndexOf(bytes, (byte)'\n');
			var header = JsonConvert.DeserializeObject<Header>(Encoding.UTF8.GetString(bytes, 0, newline));
			return (header, bytes[(newline + 1)..]);
		}

		static Header ReadHeader(string file)
		{
			using var reader = new StreamReader(file, Encoding.UTF8);
			return JsonConvert.DeserializeObject<Header>(reader.ReadLine());
		}

		public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null) => Run(() =>
		{
			var file = FileOf(key);
			var header = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Header { Key = key, Expires = absoluteExpiration }) + "\n");
			File.WriteAllBytes(file + ".tmp", [.. header, .. data]);
			File.Move(file + ".tmp", file, true);
			return Unit.Default;
		});

		public IObservable<byte[]> Get(string key) => Run(() =>
		{
			var file = FileOf(key);
			if (File.Exists(file))
			{
				var (header, data) = Read(file);
				if (!header.Expired)
				{
					return data;
				}
			}
			throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
		});

		public IObservable<IEnumerable<string>> GetAllKeys() => Run(() =>
			Directory.GetFiles(_folder).Where(f => !f.EndsWith(".tmp")).Select(ReadHeader).Where(h => !h.Expired).Select(h => h.Key).ToList().AsEnumerable());

		public IObservable<Unit> Invalidate(string key) => Run(() =>
		{
			File.Delete(FileOf(key));
			return Unit.Default;
		});

		public IObservable<Unit> Flush() => Run(() => Unit.Default);

		public IObservable<Unit> Vacuum() => Run(() =>
		{
			foreach (var file in Directory.GetFiles(_folder))
			{
				if (file.EndsWith(".tmp") || ReadHeader(file).Expired)
				{
					File.Delete(file);
				}
			}
			return Unit.Default;
		});

		class Header
		{
			public string Key;
			public DateTimeOffset? Expires;

			[JsonIgnore]
			public bool Expired => Expires < DateTimeOffset.Now;
		}
	}

	public static class BlobCacheExtensions
	{
		static readonly HttpClient _http = new HttpClient();

		/// <summary>The value stored as JSON.</summary>
		public static IObservable<Unit> InsertObject<T>(this IBlobCache cache, string key, T value, DateTimeOffset? absoluteExpiration = null) =>
			cache.Insert(key, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)), absoluteExpiration);

		/// <summary>Fails with KeyNotFoundException when the key is missing or expired.</summary>
		public static IObservable<T> GetObject<T>(this IBlobCache cache, string key) =>
			cache.Get(key).Select(data => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data)));

		public static IObservable<Unit> InvalidateObject<T>(this IBlobCache cache, string key) => cache.Invalidate(key);

		/// <summary>The body of a GET of url, kept under the url as key; fetched again when fetchAlways or not kept.</summary>
		public static IObservable<byte[]> DownloadUrl(this IBlobCache cache, string url, IDictionary<string, string> headers = null, bool fetchAlways = false, DateTimeOffset? absoluteExpiration = null) =>
			Download(cache, url, headers, fetchAlways, absoluteExpiration).ToObservable();

		static async Task<byte[]> Download(IBlobCache cache, string url, IDictionary<string, string> headers, bool fetchAlways, DateTimeOffset? absoluteExpiration)
		{
			if (!fetchAlways)
			{
				try
				{
					return await cache.Get(url).ToTask();
				}
				catch (KeyNotFoundException)
				{
				}
			}
			using var request = new HttpRequestMessage(HttpMethod.Get, url);
			foreach (var header in headers ?? new Dictionary<string, string>())
			{
				request.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
			using var response = await _http.SendAsync(request);
			response.EnsureSuccessStatusCode();
			var data = await response.Content.ReadAsByteArrayAsync();
			await cache.Insert(url, data, absoluteExpiration).ToTask();
			return data;
		}
	}
}
