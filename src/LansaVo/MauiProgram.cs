/*
 * Sets up the Android entry activity and the MAUI app. CreateMauiApp registers the App class, the
 * font aliases, the PDF view and a transient image service. It also hooks Android activity
 * creation so that Firebase, Analytics and Crashlytics start there. FirebaseReadyTcs is the shared
 * signal that other code can await until that startup has run.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using EZPhotos;
using EZPhotos.Platforms.Android;
using Firebase;
using Maui.PDFView;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Plugin.Connectivity;
using Plugin.Firebase.Analytics;
using Plugin.Firebase.Core.Platforms.Android;
using Plugin.Firebase.Crashlytics;

namespace LansaVo;

/// <summary>
/// Launcher activity. It handles the listed configuration changes, such as rotation, itself instead
/// of being recreated, and SingleTop reuses an instance that is already on top.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, LaunchMode = LaunchMode.SingleTop)]
public class MainActivity : MauiAppCompatActivity
{
}
public static class MauiProgram
{
	/// <summary>
	/// Completed in the OnCreate hook. Continuations run asynchronously, so awaiters never resume
	/// inline inside the lifecycle callback.
	/// </summary>
	internal static readonly TaskCompletionSource<bool> FirebaseReadyTcs =
		new(TaskCreationOptions.RunContinuationsAsynchronously);

	public static MauiApp CreateMauiApp()
	{
		MauiAppBuilder builder = MauiApp.CreateBuilder();
		builder.UseMauiApp<App>()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
				fonts.AddFont("FontAwesome.ttf", "FontAwesome");
			})
			.UseMauiPdfView()
			.Services.AddTransient<IImageService, ImageService>();
		builder.ConfigureLifecycleEvents(events =>
		{
			events.AddAndroid(android => android.OnCreate((activity, _) =>
			{
				// Runs on every activity creation, so the ready signal below uses TrySetResult; a
				// second OnCreate then does not throw on the already completed source.
				CrossFirebase.Initialize(activity);

				FirebaseAnalyticsImplementation.Initialize(activity);

				// Signal that Firebase is ready.
				FirebaseReadyTcs.TrySetResult(true);

				CrossFirebaseCrashlytics.Current.SetCrashlyticsCollectionEnabled(true);
			}));
		});

		return builder.Build();
	}
}
public static class MauiProgramExtensions
{
	/// <summary>
	/// Registers only the App class, without the fonts, services or Firebase hooks that
	/// CreateMauiApp adds.
	/// </summary>
	public static MauiAppBuilder UseSharedMauiApp(this MauiAppBuilder builder)
	{
		builder.UseMauiApp<App>();
		return builder;
	}
}
