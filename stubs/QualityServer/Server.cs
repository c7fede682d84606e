// Stand-in for the app's backend: the HTTP host on loopback (POST /request, GET /file, /cutsheet, /workorder, /qualityorder).
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QualityServer
{
	public static class Server
	{
		public static Task Main(string[] args) => Build(args).RunAsync();

		// A server with a fresh state (a service, for tests that change it) from seed.json (or --seed FILE); address from --urls, default http://127.0.0.1:5080; --clockOffsetMinutes N sets its clock N minutes ahead.
		public static WebApplication Build(string[] args)
		{
			var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
			if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
			builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
			State.ClockOffset = long.Parse(builder.Configuration["clockOffsetMinutes"] ?? "0") * 60000;
			var state = new State(builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
			builder.Services.AddSingleton(state);
			var app = builder.Build();
			app.MapPost("/request", context => Request(state, context));
			app.MapGet("/file/{id}", (string id) => Locked(state, () => state.Files.TryGetValue(id, out var bytes) ? Results.File(bytes, "image/jpeg") : Results.NotFound()));
			app.MapGet("/cutsheet/{id}", (string id) => Locked(state, () => Documents.CutSheet(state, id)));
			app.MapGet("/workorder/{id}", (string id) => Locked(state, () => Documents.WorkOrder(state, id)));
			app.MapGet("/qualityorder/{id}", (string id) => Locked(state, () => Documents.QualityOrder(state, id)));
			return app;
		}

		// Starts the server and returns its base address (the bound port when --urls asked for port 0).
		public static async Task<string> StartAsync(WebApplication app)
		{
			await app.StartAsync();
			return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
		}

		static IResult Locked(State state, Func<IResult> get)
		{
			lock (state) return get();
		}

		static async Task Request(State state, HttpContext context)
		{
			var req = new JObject();
			Dictionary<string, byte[]> files = null;
			JObject res;
			try
			{
				if (context.Request.HasFormContentType)
				{
					var form = await context.Request.ReadFormAsync();
					// Form keys are case-insensitive, so "command" also holds the int "Command": keep the name.
					foreach (var (key, values) in form)
					{
						req[key] = values.Count > 1 ? values.FirstOrDefault(v => !long.TryParse(v, out _)) ?? values[0] : values[0];
					}
					files = new Dictionary<string, byte[]>();
					foreach (var file in form.Files)
					{
						using var stream = new MemoryStream();
						await file.CopyToAsync(stream);
						files[file.Name] = stream.ToArray();
					}
				}
				else
				{
					using var reader = new StreamReader(context.Request.Body);
					req = JObject.Parse(await reader.ReadToEndAsync());
				}
				lock (state) res = Commands.Run(state, req, files);
				res.AddFirst(new JProperty("message", ""));
				res.AddFirst(new JProperty("code", 0));
				res.AddFirst(new JProperty("ok", true));
			}
			catch (Exception e)
			{
				res = new JObject { ["ok"] = false, ["code"] = e is Fail f ? f.Code : 1, ["message"] = e.Message };
			}
			res.AddFirst(new JProperty("responseID", (string)req["requestID"] ?? ""));
			context.Response.ContentType = "application/json; charset=utf-8";
			await context.Response.WriteAsync(res.ToString(Formatting.None));
		}
	}
}
