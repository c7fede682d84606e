// Plain stand-in of MAUI's Device, Dispatcher and animations: work is posted to the one UI thread (StandInHost.UIThread); animations set their end value at once.
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Dispatching
{
	public interface IDispatcher
	{
		bool IsDispatchRequired { get; }
		bool Dispatch(Action action);
		bool DispatchDelayed(TimeSpan delay, Action action);
	}

	public sealed class Dispatcher : IDispatcher
	{
		internal static readonly Dispatcher Main = new();

		Dispatcher() { }

		public static IDispatcher GetForCurrentThread() => Main;

		public bool IsDispatchRequired => !StandInHost.OnUIThread;

		public bool Dispatch(Action action)
		{
			StandInHost.Post(action);
			return true;
		}

		public bool DispatchDelayed(TimeSpan delay, Action action)
		{
			Task.Delay(delay).ContinueWith(_ => StandInHost.Post(action));
			return true;
		}
	}
}

namespace Microsoft.Maui.Controls
{
	public static class Device
	{
		public static string RuntimePlatform => DeviceInfo.Platform.ToString();

		public static TargetIdiom Idiom => DeviceInfo.Idiom == DeviceIdiom.Tablet ? TargetIdiom.Tablet : TargetIdiom.Phone;

		public static void BeginInvokeOnMainThread(Action action) => StandInHost.Post(action);

		public static void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			void Next() => Task.Delay(interval).ContinueWith(_ => StandInHost.Post(() => { if (callback()) Next(); }));
			Next();
		}

		// Android's named text sizes
		public static double GetNamedSize(NamedSize size, Type targetElementType) => size switch
		{
			NamedSize.Micro => 10,
			NamedSize.Medium => 17,
			NamedSize.Large => 22,
			_ => 14,
		};
	}

	public class Animation
	{
		readonly Action<double> _callback;
		readonly double _end;
		readonly Action _finished;

		public Animation(Action<double> callback, double start = 0, double end = 1, Easing easing = null, Action finished = null)
		{
			_callback = callback;
			_end = end;
			_finished = finished;
		}

		/// <summary>Runs to the end value at once on the UI thread and finishes once, even when <paramref name="repeat"/> asks for more.</summary>
		public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
			=> StandInHost.Run(() =>
			{
				_callback(_end);
				_finished?.Invoke();
				finished?.Invoke(_end, false);
				return true;
			});
	}

	public static class AnimationExtensions
	{
		public static void Animate(this IAnimatable self, string name, Action<double> callback, uint rate = 16, uint length = 250, Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
			=> new Animation(callback).Commit(self, name, rate, length, easing, finished, repeat);
	}

	public static class ViewExtensions
	{
		public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
			=> StandInHost.Run(() => { view.Opacity = opacity; return false; });

		public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
			=> StandInHost.Run(() => { view.TranslationX = x; view.TranslationY = y; return false; });

		public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
			=> StandInHost.Run(() => { view.Scale = scale; return false; });

		public static Task<bool> LayoutTo(this VisualElement view, Rect bounds, uint length = 250, Easing easing = null)
			=> StandInHost.Run(() => { view.Layout(bounds); return false; });
	}
}
