using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace LansaVo
{
	/// <summary>
	/// UI helpers; the non-UI helpers are in Utils.cs.
	/// </summary>
	public static partial class Utils
	{
		/// <summary>
		/// One client is shared by all image downloads.
		/// </summary>
		private static readonly HttpClient _httpClient = new HttpClient();

		public static bool IsLargeDevice() => Device.Idiom == TargetIdiom.Tablet;

		/// <summary>
		/// The shorter side of the screen, in device-independent units.
		/// </summary>
		public static float ShortestDeviceLength()
		{
			var displayInfo = DeviceDisplay.Current.MainDisplayInfo;
			// Pixels divided by density. For example, 1080 by 2400 at density 3 gives 360.
			return (float)(Math.Min(displayInfo.Width, displayInfo.Height) / displayInfo.Density);
		}

		public static Task RunOnMainThread(Action action) => MainThread.InvokeOnMainThreadAsync(action);

		public static Task RunOnMainThread(Func<Task> function) => MainThread.InvokeOnMainThreadAsync(function);

		/// <summary>
		/// Runs the action on the UI thread after the given milliseconds.
		/// </summary>
		public static void SetTimeout(int milliseconds, Action action)
		{
			// The delay continues on a thread-pool thread, so the action is sent back to the main
			// thread. Once scheduled it cannot be cancelled.
			Task.Delay(milliseconds).ContinueWith(_ => Device.BeginInvokeOnMainThread(action));
		}

		public static Color RandomColor() => Color.FromRgb(Random.Shared.Next(256), Random.Shared.Next(256), Random.Shared.Next(256));

		public static async Task<ImageSource> ImageSourceFromUrl(string url)
		{
			var bytes = await _httpClient.GetByteArrayAsync(url);
			// The bytes are kept so that each call of the factory can open a fresh stream.
			// GetByteArrayAsync throws on a non-success status.
			return ImageSource.FromStream(() => new MemoryStream(bytes));
		}

		/// <summary>
		/// Lazy: create runs again each time the result is enumerated.
		/// </summary>
		public static IEnumerable<T> Repeat<T>(int count, Func<T> create) => Enumerable.Range(0, count).Select(_ => create());
	}
}
