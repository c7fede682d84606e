// Plain stand-in of MAUI Controls' Application and pages: MainPage kept, OnStart/OnSleep/OnResume called by the Android lifecycle stand-in (MauiAppCompatActivity).
namespace Microsoft.Maui
{
	/// <summary>
	/// This interface is empty here, unlike MAUI's IApplication, which declares members such as
	/// CreateWindow and Windows.
	/// </summary>
	public interface IApplication
	{
	}
}

namespace Microsoft.Maui.Controls
{
	public class Page : VisualElement
	{
		public string Title { get => Get<string>(); set => Set(value); }
	}

	public class ContentPage : Page
	{
		public View Content { get => Get<View>(); set => SetChild(value); }

		internal override IEnumerable<Element> Kids() => [Content];
	}

	public class Application : Element, IApplication
	{
		public Application() => Current = this;

		public static Application Current { get; set; }

		public Page MainPage { get => Get<Page>(); set => SetChild(value); }

		internal override IEnumerable<Element> Kids() => [MainPage];

		protected virtual void OnStart() { }
		protected virtual void OnSleep() { }
		protected virtual void OnResume() { }

		bool _started;

		internal void SendStart()
		{
			if (_started) OnResume();
			else OnStart();
			_started = true;
		}

		internal void SendSleep() => OnSleep();
	}
}
