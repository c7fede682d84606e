// Stand-in for Android.App, Android.Content.PM, Android.OS and Android.Runtime (Mono.Android): manifest attributes, activity and application bases, process state.
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.Runtime
{
	/// <summary>
	/// Imitates Mono.Android's entry and process types. GetMyMemoryState reports the importance
	/// that StandIn.Create or Stop last set, not one from the system.
	/// </summary>
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 128,
		ScreenLayout = 256,
		UiMode = 512,
		ScreenSize = 1024,
		SmallestScreenSize = 2048,
		Density = 4096,
	}

	public enum LaunchMode
	{
		SingleTop = 1,
	}
}

namespace Android.OS
{
	public class Bundle
	{
	}

	public enum BuildVersionCodes
	{
		UpsideDownCake = 34,
	}

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// This is fixed at API 34 here; on Android, SdkInt is the API level of the device the
			/// app runs on.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
		}
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
	}

	public class Application
	{
		public Application(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		public virtual void OnCreate()
		{
		}
	}

	public class Activity
	{
		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStop()
		{
		}

		/// <summary>What Android's framework does to an activity: the host starts and stops it here.</summary>
		public static class StandIn
		{
			public static void Create(Activity activity, Bundle savedInstanceState = null)
			{
				ActivityManager.State = Importance.Foreground;
				activity.OnCreate(savedInstanceState);
			}

			public static void Stop(Activity activity)
			{
				ActivityManager.State = Importance.Cached;
				activity.OnStop();
			}
		}
	}

	public enum Importance
	{
		Foreground = 100,
		Visible = 200,
		Cached = 400,
	}

	public class ActivityManager
	{
		internal static Importance State = Importance.Foreground;

		public static void GetMyMemoryState(RunningAppProcessInfo outState)
		{
			outState.Importance = State;
		}

		public class RunningAppProcessInfo
		{
			public Importance Importance { get; set; }
		}
	}
}
