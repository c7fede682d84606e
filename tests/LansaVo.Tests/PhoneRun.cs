// Test helper: QualityServer in-process on a free loopback port (recording each command it gets) and the app on the stand-in Phone with a fresh temp folder, restartable on the same folders; the waits, menu, sign-in and requests the tests share.
using System.Collections.Concurrent;
using System.Text;
using Android.Bluetooth;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandInDevice;

// the app keeps static state: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LansaVo.Tests;

public sealed class PhoneRun : IAsyncDisposable
{
	/// <summary>
	/// Ceiling for every screen wait; a wait that runs out fails the test with the screen as its
	/// message.
	/// </summary>
	static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
	/// <summary>
	/// Shared by all runs and by the tests' own requests to the server.
	/// </summary>
	public static readonly HttpClient Http = new();
	WebApplication _server;
	string _folder;

	public Phone Phone { get; private set; }
	public string ServerAddress { get; private set; }
	public ConcurrentQueue<string> Commands { get; } = new();
	/// <summary>The server's data; lock it to change it.</summary>
	public QualityServer.State ServerState => _server.Services.GetRequiredService<QualityServer.State>();

	public static async Task<PhoneRun> StartAsync(params string[] serverArgs)
	{
		// A fresh folder per run keeps app data apart between tests; DisposeAsync deletes it.
		var run = new PhoneRun { _folder = Path.Combine(Path.GetTempPath(), "lansavo-test-" + Guid.NewGuid().ToString("N")) };
		// Port 0 lets the system pick a free port, and StartAsync returns the address actually
		// bound. The test's arguments come after the URL option.
		run._server = QualityServer.Server.Build(["--urls", "http://127.0.0.1:0", .. serverArgs]);
		// Records each command sent to /request, then hands the request on unchanged.
		run._server.Use(async (context, next) =>
		{
			var request = context.Request;
			if (request.Path == "/request")
			{
				string command;
				// A form may carry several command values; the first that is not a whole number is
				// recorded, or null if there is none.
				if (request.HasFormContentType) command = (await request.ReadFormAsync())["command"].FirstOrDefault(c => !long.TryParse(c, out _));
				else
				{
					// Buffering makes the body readable twice, here and in the server's handler;
					// leaveOpen keeps the reader from closing it.
					request.EnableBuffering();
					command = (string)JObject.Parse(await new StreamReader(request.Body, leaveOpen: true).ReadToEndAsync())["command"];
					// Without this rewind the server's handler would read an empty body.
					request.Body.Position = 0;
				}
				run.Commands.Enqueue(command);
			}
			await next();
		});
		run.ServerAddress = await QualityServer.Server.StartAsync(run._server);
		run.Launch(run.ServerAddress);
		return run;
	}

	/// <summary>A new run signed in as this user (on this site, for a user with several), at the order list.</summary>
	public static async Task<PhoneRun> SignedInAsync(string user, string site = null)
	{
		var run = await StartAsync();
		run.Login(user);
		if (site != null) run.Pick(site);
		run.Shows("Select Order");
		return run;
	}

	// a new process on the phone's folders (Phone.Start resets the app's statics); the version check is done: the sign-in fields or Try Again, no overlay
	void Launch(string serverAddress)
	{
		Phone = new Phone(Path.Combine(_folder, "files"), Path.Combine(_folder, "cache"));
		Phone.Start(serverAddress);
		// '--- ' marks any overlay or dialog, so the start counts as done only once none is up.
		Until(s => (s.Contains("[Email: ") || s.Contains("< Try Again >")) && !s.Contains("--- "));
	}

	/// <summary>Leaves the app (OnSleep), the process ends (the scanner link with it), and the app starts again on the same phone folders: the new phone.</summary>
	public Phone Restart()
	{
		// The scanner link is dropped inside the app before the process stops.
		Phone.Run(() => App.CrossBarcode?.Disconnect());
		Phone.Stop();
		// No address is passed on restart: the app relaunches on what the phone folders already
		// hold.
		Launch(null);
		return Phone;
	}

	/// <summary>Waits until the screen meets the condition.</summary>
	public void Until(Func<string, bool> holds) => Assert.True(Phone.WaitFor(() => holds(Phone.Screen()), Wait), Phone.Screen());

	/// <summary>
	/// On timeout the message lists every expected text, followed by the screen.
	/// </summary>
	public void Shows(params string[] texts) => Assert.True(Phone.WaitFor(() => texts.All(Phone.Screen().Contains), Wait), $"no \"{string.Join("\", \"", texts)}\" on\n{Phone.Screen()}");

	/// <summary>The text shows and no loading overlay is up.</summary>
	public void See(string text) => Until(s => s.Contains(text) && !s.Contains("--- LoadingOverlay ---"));

	public void Gone(string text) => Until(s => !s.Contains(text));

	/// <summary>Signs in as this user (password: the name and 123) once the login screen is ready; then, if <paramref name="signedIn"/>, waits until the login screen and every overlay and dialog are gone.</summary>
	public void Login(string user, bool signedIn = true)
	{
		// Waits out the loading overlay before typing.
		Until(s => s.Contains("[Email: ") && s.Contains("< Login >") && !s.Contains("--- LoadingOverlay ---"));
		Phone.Type("Email", user);
		Phone.Type("Password", user + "123");
		Phone.Tap("Login");
		// '--- ' matches any overlay or dialog header.
		if (signedIn) Until(s => !s.Contains("< Login >") && !s.Contains("--- "));
	}

	/// <summary>Picks the list item or choice that starts with this text, once it shows.</summary>
	public void Pick(string item)
	{
		// List items and choices show with a '* ' prefix.
		Shows("* " + item);
		Phone.Pick(item);
	}

	/// <summary>Picks this entry of the header's menu.</summary>
	public void Menu(string entry)
	{
		Phone.Tap("Menu");
		See("--- ChoiceListDialog ---");
		Pick(entry);
	}

	/// <summary>Opens an order from the list, closing its notes viewer if that opens first, until the workflow shows this text.</summary>
	public void Open(string order, string shows = "< Pause >")
	{
		Pick(order);
		// Either the workflow or a notes viewer may come up first.
		Until(s => s.Contains(shows) || s.Contains("Viewing Notes"));
		if (Phone.Screen().Contains("Viewing Notes")) Phone.Tap("Close");
		Shows(shows);
	}

	/// <summary>Takes a photo for the current job (camera icon, then the notes and photos modal's camera) and continues.</summary>
	public void AddPhoto()
	{
		Phone.Tap("{f030}");
		Shows("Add note and photos");
		Phone.Tap("{f030}");
		// Waits until every overlay and dialog from taking the photo has closed.
		Gone("--- ");
		Phone.Tap("Continue");
	}

	/// <summary>The first element of this type on the page.</summary>
	public T Find<T>() => Phone.Run(() => All(Application.Current.MainPage).OfType<T>().First());

	/// <summary>
	/// Depth-first with each element before its children, so First returns the outermost match.
	/// </summary>
	static IEnumerable<Element> All(Element element) => element.GetVisualChildren().OfType<Element>().SelectMany(All).Prepend(element);

	/// <summary>A request to QualityServer from another client.</summary>
	public async Task<JObject> Post(object request) =>
		JObject.Parse(await (await Http.PostAsync(ServerAddress + "/request", new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync());

	/// <summary>Another client signs in as this user (password: the name and 123): the server's answer, with its session token.</summary>
	public async Task<JObject> SignIn(string user)
	{
		var answer = await Post(new { command = "signIn", email = user, password = user + "123", timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
		Assert.True((bool)answer["ok"], (string)answer["message"]);
		return answer;
	}

	/// <summary>Another client asks the server as this user: the command with these fields and the user's session token.</summary>
	public async Task<JObject> Ask(string user, string command, JObject fields)
	{
		// Each call signs in anew and uses that fresh session token.
		var signIn = await SignIn(user);
		fields["command"] = command;
		fields["sessionToken"] = signIn["sessionToken"];
		return await Post(fields);
	}

	/// <summary>The order as the server holds it.</summary>
	public async Task<JObject> Order(string id)
	{
		// Read as ann, whichever user the test runs as.
		var answer = await Ask("ann", "getQualityOrder", new JObject { ["qualityOrder_id"] = id });
		Assert.True((bool)answer["ok"], (string)answer["message"]);
		return (JObject)answer["qualityOrder"];
	}

	public async ValueTask DisposeAsync()
	{
		try
		{
			// online again while the app still hears it
			Phone.Online();
			Phone.Run(() => App.CrossBarcode?.Disconnect());
			Phone.Stop();
		}
		finally
		{
			BluetoothAdapter.StandIn.AdapterDisabled = BluetoothAdapter.StandIn.AdapterMissing = BluetoothAdapter.StandIn.ConnectFails = false;
			await _server.DisposeAsync();
			// Deleted last, after the app and the server have stopped.
			Directory.Delete(_folder, true);
		}
	}
}
