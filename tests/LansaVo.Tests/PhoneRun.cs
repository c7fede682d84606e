// Test helper: QualityServer in-process on a free loopback port and the app started on the stand-in Phone with a fresh temp folder.
using Microsoft.AspNetCore.Builder;
using StandInDevice;

// the app keeps static state: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LansaVo.Tests;

public sealed class PhoneRun : IAsyncDisposable
{
	WebApplication _server;
	string _folder;

	public Phone Phone { get; private set; }
	public string ServerAddress { get; private set; }

	public static async Task<PhoneRun> StartAsync(params string[] serverArgs)
	{
		var run = new PhoneRun { _folder = Path.Combine(Path.GetTempPath(), "lansavo-test-" + Guid.NewGuid().ToString("N")) };
		run._server = QualityServer.Server.Build(["--urls", "http://127.0.0.1:0", .. serverArgs]);
		run.ServerAddress = await QualityServer.Server.StartAsync(run._server);
		run.Phone = new Phone(Path.Combine(run._folder, "files"), Path.Combine(run._folder, "cache"));
		run.Phone.Start(run.ServerAddress);
		return run;
	}

	/// <summary>Stops the app and starts it again on the same phone folders.</summary>
	public void Restart()
	{
		Phone.Stop();
		Phone = new Phone(Path.Combine(_folder, "files"), Path.Combine(_folder, "cache"));
		Phone.Start();
	}

	public async ValueTask DisposeAsync()
	{
		Phone?.Stop();
		await _server.DisposeAsync();
		Directory.Delete(_folder, true);
	}
}
