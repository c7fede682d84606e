// Plain stand-in of MAUI Hosting, LifecycleEvents and the Android entry classes (MauiApplication, MauiAppCompatActivity): builds the DI container and starts the App the way MAUI on Android does.
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;

namespace Microsoft.Maui.Hosting
{
	/// <summary>
	/// Imitates MAUI hosting on Android. The builder's service collection holds the App type, the
	/// fonts and the lifecycle handlers as singletons. MauiApplication.OnCreate builds the
	/// provider, and MauiAppCompatActivity.OnCreate reads it through MauiApplication.Current, so
	/// the application must be created before the activity.
	/// </summary>
	public sealed class MauiApp
	{
		internal MauiApp(IServiceProvider services) => Services = services;

		public IServiceProvider Services { get; }

		/// <summary>
		/// useDefaults is ignored and the builder starts with an empty container, unlike MAUI,
		/// which registers its default services.
		/// </summary>
		public static MauiAppBuilder CreateBuilder(bool useDefaults = true) => new();
	}

	public sealed class MauiAppBuilder
	{
		internal MauiAppBuilder() { }

		public IServiceCollection Services { get; } = new ServiceCollection();

		/// <summary>
		/// This only builds the provider; MAUI's Build also runs the registered
		/// IMauiInitializeService instances.
		/// </summary>
		public MauiApp Build() => new(Services.BuildServiceProvider());

		// one instance per builder, kept in the container
		internal T Single<T>() where T : class, new()
		{
			if (Services.FirstOrDefault(d => d.ServiceType == typeof(T))?.ImplementationInstance is T found) return found;
			var made = new T();
			Services.AddSingleton(made);
			return made;
		}
	}

	public sealed class FontDescriptor
	{
		public FontDescriptor(string filename, string alias) { Filename = filename; Alias = alias; }

		public string Filename { get; }
		public string Alias { get; }
	}

	public interface IFontCollection : ICollection<FontDescriptor>
	{
	}

	public sealed class FontCollection : List<FontDescriptor>, IFontCollection
	{
	}

	public static class FontCollectionExtensions
	{
		public static IFontCollection AddFont(this IFontCollection fontCollection, string filename, string alias = null)
		{
			fontCollection.Add(new FontDescriptor(filename, alias));
			return fontCollection;
		}
	}

	public static class FontsMauiAppBuilderExtensions
	{
		/// <summary>The fonts end up in the container as the FontCollection singleton.</summary>
		public static MauiAppBuilder ConfigureFonts(this MauiAppBuilder builder, Action<IFontCollection> configureDelegate)
		{
			configureDelegate?.Invoke(builder.Single<FontCollection>());
			return builder;
		}
	}
}

namespace Microsoft.Maui.Controls.Hosting
{
	public static class AppHostBuilderExtensions
	{
		public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : class, IApplication
		{
			builder.Services.TryAddSingleton<IApplication, TApp>();
			return builder;
		}
	}
}

namespace Microsoft.Maui.LifecycleEvents
{
	public interface ILifecycleBuilder
	{
		void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate;
	}

	public interface IAndroidLifecycleBuilder : ILifecycleBuilder
	{
	}

	sealed class LifecycleEventList : IAndroidLifecycleBuilder
	{
		readonly List<(string Name, Delegate Action)> _events = new();

		public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate => _events.Add((eventName, action));

		public IEnumerable<TDelegate> Get<TDelegate>(string eventName) => _events.Where(e => e.Name == eventName).Select(e => e.Action).OfType<TDelegate>().ToList();
	}

	public static class AndroidLifecycle
	{
		public delegate void OnCreate(Android.App.Activity activity, Bundle savedInstanceState);
	}

	public static class AppHostBuilderExtensions
	{
		public static MauiAppBuilder ConfigureLifecycleEvents(this MauiAppBuilder builder, Action<ILifecycleBuilder> configureDelegate)
		{
			configureDelegate?.Invoke(builder.Single<LifecycleEventList>());
			return builder;
		}
	}

	public static class AndroidLifecycleExtensions
	{
		public static ILifecycleBuilder AddAndroid(this ILifecycleBuilder builder, Action<IAndroidLifecycleBuilder> configureDelegate)
		{
			configureDelegate?.Invoke((IAndroidLifecycleBuilder)builder);
			return builder;
		}
	}

	public static class AndroidLifecycleBuilderExtensions
	{
		public static IAndroidLifecycleBuilder OnCreate(this IAndroidLifecycleBuilder lifecycle, AndroidLifecycle.OnCreate del)
		{
			lifecycle.AddEvent(nameof(AndroidLifecycle.OnCreate), del);
			return lifecycle;
		}
	}
}

namespace Microsoft.Maui
{
	/// <summary>The Android application class: OnCreate sets up the phone (StandInHost) and builds the MauiApp.</summary>
	public abstract class MauiApplication : Android.App.Application
	{
		protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership) { }

		public static MauiApplication Current { get; private set; }

		public IServiceProvider Services { get; protected set; }

		protected abstract MauiApp CreateMauiApp();

		public override void OnCreate()
		{
			StandInHost.Start();
			Current = this;
			Services = CreateMauiApp().Services;
			base.OnCreate();
		}
	}

	/// <summary>The Android activity: OnCreate runs the AndroidLifecycle.OnCreate handlers, creates the App (IApplication) from the container with its MauiContext, sizes the page to the display and starts the App (resumes it when created again); OnStop puts it to sleep.</summary>
	public class MauiAppCompatActivity : Android.App.Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			var services = MauiApplication.Current.Services;
			foreach (var handler in services.GetService<LifecycleEventList>()?.Get<AndroidLifecycle.OnCreate>(nameof(AndroidLifecycle.OnCreate)) ?? [])
				handler(this, savedInstanceState);
			var app = (Controls.Application)services.GetRequiredService<IApplication>();
			app.Handler = new ElementHandler { MauiContext = new MauiContext(services) };
			Controls.Application.Current = app;
			var display = DeviceDisplay.Current.MainDisplayInfo;
			app.MainPage?.Layout(new Rect(0, 0, display.Width / display.Density, display.Height / display.Density));
			app.SendStart();
		}

		protected override void OnStop()
		{
			base.OnStop();
			Controls.Application.Current?.SendSleep();
		}
	}
}
