// Plain stand-in of MAUI's Device and animations: work is posted to the one UI thread (StandInHost.UIThread); animations set their end value at once.
using Microsoft.Maui.Devices;
using Microsoft.Maui.Hosting;

// the namespace of one of the global usings a MAUI app gets; the app calls nothing in it
namespace Microsoft.Maui.Dispatching
{
	public interface IDispatcher
	{
	}
}

namespace Microsoft.Maui.Controls
{
	public static class Device
	{
		public static string RuntimePlatform => DeviceInfo.Platform.ToString();

		public static TargetIdiom Idiom => DeviceInfo.Idiom == DeviceIdiom.Tablet ? TargetIdiom.Tablet : TargetIdiom.Phone;

		public static void BeginInvokeOnMainThread(Action action) => StandInHost.Post(action);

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
	}
}
