// Plain stand-in of the phone under MAUI: the one UI thread, and the Essentials platform hooks (device, display, folders, network, camera, launcher) set through Essentials' internal SetCurrent/SetDefault.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Hosting
{
	/// <summary>What the host (Device console, tests) sets before the app starts and switches while it runs.</summary>
	public static class StandInHost
	{
		static Phone _phone;
		static bool _online = true;
		static HarmonyLib.Harmony _fileOpener;

		/// <summary>The UI thread's context; MAUI posts (Device, MainThread, animations) go here. Captured at app start if the host set none.</summary>
		public static SynchronizationContext UIThread { get; set; }

		/// <summary>JPEG file the camera takes next (MediaPicker.CapturePhotoAsync returns a copy in the cache folder); null: a plain grey picture.</summary>
		public static string CameraPhoto { get; set; }

		/// <summary>Raised with each URI the app asks the Launcher to open.</summary>
		public static event Action<Uri> UriOpened;

		/// <summary>The phone's network; switching it raises Connectivity.ConnectivityChanged.</summary>
		public static bool IsOnline
		{
			get => _online;
			set
			{
				if (_online == value) return;
				_online = value;
				_phone?.RaiseConnectivityChanged();
			}
		}

		/// <summary>Installs the phone into Essentials with its app-data and cache folders (created if missing); again: new folders, same phone.</summary>
		public static void Setup(string appDataDirectory, string cacheDirectory)
		{
			Directory.CreateDirectory(appDataDirectory);
			Directory.CreateDirectory(cacheDirectory);
			_phone ??= new Phone();
			_phone.AppDataDirectory = appDataDirectory;
			_phone.CacheDirectory = cacheDirectory;
			DeviceInfo.SetCurrent(_phone);
			DeviceDisplay.SetCurrent(_phone);
			FileSystem.SetCurrent(_phone);
			Connectivity.SetCurrent(_phone);
			MediaPicker.SetDefault(_phone);
			Launcher.SetDefault(_phone);
			MainThread.SetCustomImplementation(() => OnUIThread, Post);
			if (_fileOpener != null) return;
			_fileOpener = new HarmonyLib.Harmony("StandInHost");
			_fileOpener.Patch(typeof(FileBase).GetMethod(nameof(FileBase.PlatformOpenReadAsync), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
				prefix: new HarmonyLib.HarmonyMethod(typeof(StandInHost).GetMethod(nameof(OpenRead), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)));
		}

		// at app start: the host's setup, or folders under the temp folder
		internal static void Start()
		{
			UIThread ??= SynchronizationContext.Current;
			if (_phone == null)
			{
				var root = Path.Combine(Path.GetTempPath(), "MauiStandIn");
				Setup(Path.Combine(root, "files"), Path.Combine(root, "cache"));
			}
		}

		internal static bool OnUIThread => UIThread == null || SynchronizationContext.Current == UIThread;

		internal static void Post(Action action)
		{
			if (UIThread == null) action();
			else UIThread.Post(_ => action(), null);
		}

		// runs at once on the UI thread, else posts there
		internal static Task<T> Run<T>(Func<T> func)
		{
			if (OnUIThread) return Task.FromResult(func());
			var done = new TaskCompletionSource<T>();
			Post(() =>
			{
				try { done.SetResult(func()); }
				catch (Exception e) { done.SetException(e); }
			});
			return done.Task;
		}

		// the portable Essentials cannot open a file (FileResult.OpenReadAsync throws): the phone opens it from its path
		static bool OpenRead(FileBase __instance, ref Task<Stream> __result)
		{
			__result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
			return false;
		}

		sealed class Phone : IDeviceInfo, IDeviceDisplay, IFileSystem, IConnectivity, IMediaPicker, ILauncher
		{
			const string GreyJpeg = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAA0JCgsKCA0LCgsODg0PEyAVExISEyccHhcgLikxMC4pLSwzOko+MzZGNywtQFdBRkxOUlNSMj5aYVpQYEpRUk//2wBDAQ4ODhMREyYVFSZPNS01T09PT09PT09PT09PT09PT09PT09PT09PT09PT09PT09PT09PT09PT09PT09PT09PT0//wAARCAAwAEADASIAAhEBAxEB/8QAFAABAAAAAAAAAAAAAAAAAAAAAP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/xAAUAQEAAAAAAAAAAAAAAAAAAAAA/8QAFBEBAAAAAAAAAAAAAAAAAAAAAP/aAAwDAQACEQMRAD8AAAAAAAAAAAAAAAAAAAAAAAAA/9k=";

			public string Model => "StandIn";
			public string Manufacturer => "StandIn";
			public string Name => "Phone";
			public string VersionString => "14";
			public Version Version => new(14, 0);
			public DevicePlatform Platform => DevicePlatform.Android;
			public DeviceIdiom Idiom => DeviceIdiom.Phone;
			public DeviceType DeviceType => DeviceType.Virtual;

			public bool KeepScreenOn { get; set; }
			public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
			public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;

			public string AppDataDirectory { get; set; }
			public string CacheDirectory { get; set; }
			public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
			public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));

			public NetworkAccess NetworkAccess => _online ? NetworkAccess.Internet : NetworkAccess.None;
			public IEnumerable<ConnectionProfile> ConnectionProfiles => _online ? [ConnectionProfile.WiFi] : [];
			public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
			public void RaiseConnectivityChanged() => ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));

			public bool IsCaptureSupported => true;

			public async Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
			{
				var path = Path.Combine(CacheDirectory, $"IMG_{DateTime.Now:yyyyMMdd_HHmmss_fff}.jpg");
				if (CameraPhoto != null) File.Copy(CameraPhoto, path, true);
				else await File.WriteAllBytesAsync(path, Convert.FromBase64String(GreyJpeg));
				return new FileResult(path);
			}

			public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => CapturePhotoAsync(options);
			public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => [await CapturePhotoAsync(options)];
			public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => throw new FeatureNotSupportedException();
			public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => throw new FeatureNotSupportedException();
			public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => throw new FeatureNotSupportedException();

			public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
			public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(true);
			public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);

			public Task<bool> OpenAsync(Uri uri)
			{
				UriOpened?.Invoke(uri);
				return Task.FromResult(true);
			}
		}
	}
}
