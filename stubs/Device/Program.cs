// Stand-in for the phone's screen and fingers: the console that starts LansaVo on a Phone, prints the screen after each input and reads commands from stdin.
using Android.Bluetooth;
using Microsoft.Maui.Hosting;

namespace StandInDevice
{
	public static class Program
	{
		const string Usage = "commands: tap TEXT (TEXT #N: the N-th) | tap ABOVE > TEXT | type FIELD = TEXT | pick TEXT | drag A -> B | pull | scan CODE | photo PATH | offline [next] | online | bluetooth on|off|missing|fails | screen | quit";

		public static int Main(string[] args)
		{
			string server = null;
			var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			var data = Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, ".lansavo-device");
			for (var i = 0; i < args.Length; i += 2)
			{
				if (i + 1 < args.Length && args[i] == "--server") server = args[i + 1];
				else if (i + 1 < args.Length && args[i] == "--data") data = args[i + 1];
				else
				{
					Console.Error.WriteLine("usage: Device [--server URL] [--data DIR]");
					return 2;
				}
			}

			var phone = new Phone(Path.Combine(data, "files"), Path.Combine(data, "cache"));
			System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());
			StandInHost.UriOpened += uri => Console.WriteLine($"(the phone opens {uri})");
			var commands = new Dictionary<string, Action<string>>
			{
				["tap"] = rest => { var at = rest.IndexOf(" > ", StringComparison.Ordinal); if (at < 0) phone.Tap(rest); else phone.Tap(rest[(at + 3)..].Trim(), rest[..at].Trim()); },
				["type"] = rest => { var (field, text) = Split(rest, "="); phone.Type(field, text); },
				["pick"] = phone.Pick,
				["pull"] = _ => phone.Pull(),
				["drag"] = rest => { var (from, to) = Split(rest, "->"); phone.Drag(from, to); },
				["scan"] = phone.Scan,
				["photo"] = phone.Photo,
				["offline"] = rest => { if (rest == "next") phone.OfflineOnNextAnswer(); else phone.Offline(); },
				["online"] = _ => phone.Online(),
				["bluetooth"] = rest => { Bluetooth(rest); phone.WaitIdle(); },
				["screen"] = _ => phone.WaitIdle(),
			};

			phone.Start(server);
			Print(phone);
			string line;
			while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
			{
				if (line.Length == 0) continue;
				var space = line.IndexOf(' ');
				var verb = space < 0 ? line : line[..space];
				try
				{
					if (commands.TryGetValue(verb, out var command)) command(space < 0 ? "" : line[(space + 1)..].Trim());
					else Console.WriteLine(Usage);
				}
				catch (Exception e)
				{
					Console.WriteLine($"! {e.Message}");
				}
				Print(phone);
			}
			phone.Stop();
			return 0;
		}

		// the radio: on (working), off (switched off), missing (no adapter), fails (the scanner does not answer)
		static void Bluetooth(string state)
		{
			if (state is not ("on" or "off" or "missing" or "fails")) throw new FormatException(Usage);
			BluetoothAdapter.StandIn.AdapterDisabled = state == "off";
			BluetoothAdapter.StandIn.AdapterMissing = state == "missing";
			BluetoothAdapter.StandIn.ConnectFails = state == "fails";
		}

		static (string, string) Split(string text, string separator)
		{
			var at = text.IndexOf(separator, StringComparison.Ordinal);
			if (at < 0) throw new FormatException($"expected \"{separator}\"; {Usage}");
			return (text[..at].Trim(), text[(at + separator.Length)..].Trim());
		}

		static void Print(Phone phone)
		{
			Console.WriteLine("======== screen ========");
			Console.WriteLine(phone.Screen());
			Console.WriteLine("========================");
			Console.Write("> ");
		}
	}
}
