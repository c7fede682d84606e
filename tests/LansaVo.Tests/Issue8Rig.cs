// Test helper for the chrome tests: QualityServer in-process (recording each command it gets) and the app on a Phone that can be restarted on the same folders.
using System.Collections.Concurrent;
using System.Net.Http.Json;
using Android.Bluetooth;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using StandInDevice;

namespace LansaVo.Tests;

public sealed class Issue8Rig : IAsyncDisposable
{
	WebApplication _server;
	string _folder;

	public Phone Phone { get; private set; }
	public string ServerAddress { get; private set; }
	public ConcurrentQueue<string> Commands { get; } = new();

	public static async Task<Issue8Rig> StartAsync()
	{
		var rig = new Issue8Rig { _folder = Path.Combine(Path.GetTempPath(), "lansavo-test-" + Guid.NewGuid().ToString("N")) };
		rig._server = QualityServer.Server.Build(["--urls", "http://127.0.0.1:0"]);
		rig._server.Use(async (context, next) =>
		{
			var request = context.Request;
			string command;
			if (request.HasFormContentType) command = (await request.ReadFormAsync())["command"].FirstOrDefault(c => !long.TryParse(c, out _));
			else
			{
				request.EnableBuffering();
				command = (string)JObject.Parse(await new StreamReader(request.Body, leaveOpen: true).ReadToEndAsync())["command"];
				request.Body.Position = 0;
			}
			rig.Commands.Enqueue(command);
			await next();
		});
		rig.ServerAddress = await QualityServer.Server.StartAsync(rig._server);
		rig.Launch(rig.ServerAddress);
		return rig;
	}

	// a new process: the app's static hooks and queue as before its first start (no-op hooks, so the request loop never meets a null)
	void Launch(string serverAddress)
	{
		StandInHost.Setup(Path.Combine(_folder, "files"), Path.Combine(_folder, "cache"));
		Api.ProcessQueuedRequestCompleted = (_, _) => Task.FromResult(false);
		Api.ProcessQueueRequest = (_, _) => Task.CompletedTask;
		Api.ProcessSaveRequestToDisk = _ => Task.CompletedTask;
		Api.ProcessQueueChanged = Api.ProcessLoadNext = () => Task.CompletedTask;
		Api.IsProcessingQueueChanged = Api.IsThrottlingRequestsChanged = _ => { };
		Api.RequestQueue.Clear();
		Api.ClearSessionToken();
		App.CurrentUser = null;
		Unhook();
		Phone = new Phone(Path.Combine(_folder, "files"), Path.Combine(_folder, "cache"));
		Phone.Start(serverAddress);
		// the version check is done: the sign-in fields or Try Again, no overlay
		Assert.True(Phone.WaitFor(() => Phone.Screen() is var s && (s.Contains("[Email: ") || s.Contains("< Try Again >")) && !s.Contains("--- "), TimeSpan.FromSeconds(20)), Phone.Screen());
	}

	// the app's handlers of preference and network changes go with its process; preferences as on a new phone
	static void Unhook()
	{
		Preferences.Changed = null;
		Preferences.CurrentPreferencesStruct = new() { ThemeName = "Light" };
		Styles.CurrentThemeName = "Light";
		typeof(ConnectivityImplementation).GetField("ConnectivityChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(CrossConnectivity.Current, null);
	}

	/// <summary>Leaves the app (OnSleep), the process ends (the scanner link with it), and the app starts again on the same phone: the new phone.</summary>
	public Phone Restart()
	{
		Phone.Run(() => App.CrossBarcode?.Disconnect());
		Phone.Stop();
		Launch(null);
		return Phone;
	}

	public void Shows(string text) => Assert.True(Phone.WaitFor(() => Phone.Screen().Contains(text), TimeSpan.FromSeconds(20)), $"no \"{text}\" on\n{Phone.Screen()}");

	public void Login(string user)
	{
		Shows("[Email: ");
		Phone.Type("Email", user);
		Phone.Type("Password", user + "123");
		Phone.Tap("Login");
		Assert.True(Phone.WaitFor(() => Phone.Screen() is var s && !s.Contains("< Login >") && !s.Contains("--- "), TimeSpan.FromSeconds(20)), Phone.Screen());
	}

	/// <summary>Picks the list item or choice that starts with this text, once it shows.</summary>
	public void Pick(string item)
	{
		Shows("* " + item);
		Phone.Pick(item);
	}

	/// <summary>Picks this entry of the header's menu.</summary>
	public void Menu(string entry)
	{
		Phone.Tap("Menu");
		Pick(entry);
	}

	/// <summary>Opens an order from the list (the order's workflow shows).</summary>
	public void Open(string order)
	{
		Pick(order);
		Shows("< Pause >");
	}

	/// <summary>Takes a photo for the current job (camera icon, then the notes and photos modal's camera) and continues.</summary>
	public void AddPhoto()
	{
		Phone.Tap("{f030}");
		Shows("Add note and photos");
		Phone.Tap("{f030}");
		Assert.True(Phone.WaitFor(() => !Phone.Screen().Contains("--- "), TimeSpan.FromSeconds(20)), Phone.Screen());
		Phone.Tap("Continue");
	}

	/// <summary>The first element of this type on the page.</summary>
	public T Find<T>() => Phone.Run(() => All(Application.Current.MainPage).OfType<T>().First());

	static IEnumerable<Element> All(Element element) => element.GetVisualChildren().OfType<Element>().SelectMany(All).Prepend(element);

	/// <summary>A request to QualityServer from another client.</summary>
	public async Task<JObject> Post(object request)
	{
		using var http = new HttpClient();
		return JObject.Parse(await (await http.PostAsJsonAsync(ServerAddress + "/request", request)).Content.ReadAsStringAsync());
	}

	public async ValueTask DisposeAsync()
	{
		try
		{
			Phone.Run(() => App.CrossBarcode?.Disconnect());
			Phone.Stop();
		}
		finally
		{
			Unhook();
			StandInHost.IsOnline = true;
			BluetoothAdapter.StandIn.AdapterDisabled = BluetoothAdapter.StandIn.AdapterMissing = BluetoothAdapter.StandIn.ConnectFails = false;
			await _server.DisposeAsync();
			Directory.Delete(_folder, true);
		}
	}
}
