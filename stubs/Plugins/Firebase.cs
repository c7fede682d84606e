// Stand-in for Plugin.Firebase (Core, Analytics, Crashlytics) and Firebase (Xamarin.Firebase.Common): records what it is given and writes a log line to Trace.
using System.Collections.Concurrent;
using Trace = System.Diagnostics.Trace;
using Android.App;

namespace Firebase
{
	public sealed class FirebaseApp
	{
		FirebaseApp(Activity activity)
		{
			Activity = activity;
		}

		/// <summary>
		/// Before InitializeApp runs, this is null here, unlike Firebase, whose default instance
		/// throws when no app has been initialized.
		/// </summary>
		public static FirebaseApp Instance { get; private set; }

		public Activity Activity { get; }

		public static FirebaseApp InitializeApp(Activity activity)
		{
			Trace.WriteLine($"[Firebase] initialized for {activity?.GetType().Name}");
			return Instance = new FirebaseApp(activity);
		}
	}
}

namespace Plugin.Firebase.Core.Platforms.Android
{
	public static class CrossFirebase
	{
		public static void Initialize(Activity activity) => global::Firebase.FirebaseApp.InitializeApp(activity);
	}
}

namespace Plugin.Firebase.Analytics
{
	public interface IFirebaseAnalytics
	{
		void LogEvent(string eventName, IDictionary<string, object> parameters);
	}

	public sealed class FirebaseAnalyticsImplementation : IFirebaseAnalytics
	{
		/// <summary>Every event logged, in order (for tests).</summary>
		public static readonly ConcurrentQueue<(string Name, IDictionary<string, object> Parameters)> LoggedEvents = new ConcurrentQueue<(string, IDictionary<string, object>)>();

		public static void Initialize(Activity activity)
		{
		}

		/// <summary>
		/// Nothing is sent anywhere: the event is only queued in LoggedEvents and written to Trace.
		/// </summary>
		public void LogEvent(string eventName, IDictionary<string, object> parameters)
		{
			LoggedEvents.Enqueue((eventName, parameters));
			Trace.WriteLine($"[Firebase] event {eventName} {string.Join(", ", parameters?.Select(p => $"{p.Key}={p.Value}") ?? [])}");
		}
	}

	public static class CrossFirebaseAnalytics
	{
		public static IFirebaseAnalytics Current { get; } = new FirebaseAnalyticsImplementation();
	}
}

namespace Plugin.Firebase.Crashlytics
{
	public sealed class FirebaseCrashlyticsImplementation
	{
		public bool IsCrashlyticsCollectionEnabled { get; private set; }

		public void SetCrashlyticsCollectionEnabled(bool enabled)
		{
			IsCrashlyticsCollectionEnabled = enabled;
			Trace.WriteLine($"[Firebase] crashlytics collection {(enabled ? "enabled" : "disabled")}");
		}
	}

	public static class CrossFirebaseCrashlytics
	{
		public static FirebaseCrashlyticsImplementation Current { get; } = new FirebaseCrashlyticsImplementation();
	}
}
