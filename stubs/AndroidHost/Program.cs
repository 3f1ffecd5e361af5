// The Android host stand-in's start: `dotnet run --project stubs/AndroidHost [-- [--app <Ralmetra.Droid.dll>]
// [--data <folder>] [--view <file.epub> | --service <Name> | --push <json>]]` (the last two start the
// app's process without its UI, for that service or push message, as Android does). It stands in for Android's part only (see AndroidRuntime);
// the screen is shown in the terminal and commands are read from standard input:
// "N" taps control N (on a field: its Return key), "N text" types text into field N, "N swipe" swipes
// list row N left as a finger does (an open row then lists what it uncovers), "back", "pause",
// "resume", "stop", "start", "destroy", "view <file>" (a VIEW intent with the file), "url <address>"
// (an app URL intent), "service <Name>" (starts the app's service of that manifest or class name),
// "broadcast <action> [uri]" (a broadcast from outside the app; a media button's carries a play/pause press), "query <uri>" (a content URI through
// the app's providers: the rows, or the size of the file the provider opens), "push <json>" (a push
// message with that JSON under its "json" key, handed to the app's Firebase messaging service), "car [id]"
// (Android Auto's media browser connects to the app's service and lists the children of the root or of the id),
// "offer <product id> <price> <currency> <period>" (Play offers that subscription product from now on, as
// the app's publisher sets it up in the store; nothing is paid), "notifications" (the status bar), "show",
// "wait S", "quit"; the phone's hardware and the system's screens as DeviceCommands says (USB devices
// and their permission, storage volumes, the folder picker).
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace AndroidHost
{
	public static class Program
	{
		private static AndroidAuto _androidAuto;

		public static int Main(string[] args)
		{
			string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
			var appPath = Option("--app") ?? FindApp();
			if (appPath == null)
			{
				Console.Error.WriteLine("The app (Ralmetra.Droid.dll) was not found: build Ralmetra.Droid or pass --app <path>.");
				return 1;
			}

			var host = new Host(AndroidRuntime.LoadApp(appPath), Option("--data") ?? Host.DefaultDataFolder());
			DeviceCommands.Announce(host.Runtime);
			string lastShown = null;
			host.Looper.Failed += e => Console.Error.WriteLine($"! {e}");
			Android.Widget.Toast.Shown += (_, toast) => Console.WriteLine($"(toast) {toast.Text}");
			host.Looper.Idle += () =>
			{
				var shown = host.Screen.Render();
				if (shown == lastShown)
					return;
				lastShown = shown;
				Console.WriteLine(shown);
			};
			var view = Option("--view");
			var service = Option("--service");
			var push = Option("--push");
			if (service != null || push != null)
				host.Looper.Dispatch(() =>
				{
					host.StartProcess();
					Run(host, service != null ? "service" : "push", service ?? push, () => lastShown = null);
				});
			else
				host.Looper.Dispatch(() => host.Start(view != null ? AndroidRuntime.ViewIntent(view) : AndroidRuntime.MainIntent()));
			new Thread(() => ReadCommands(host, () => lastShown = null)) { IsBackground = true, Name = "Terminal input" }.Start();
			host.Looper.Prepare();
			host.Looper.Loop();
			return 0;
		}

		private static string FindApp()
		{
			var beside = Path.Combine(AppContext.BaseDirectory, "Ralmetra.Droid.dll");
			if (File.Exists(beside))
				return beside;
			for (var folder = new DirectoryInfo(Directory.GetCurrentDirectory()); folder != null; folder = folder.Parent)
			{
				var built = Path.Combine(folder.FullName, "Ralmetra.Droid", "bin", "Debug", "net10.0", "Ralmetra.Droid.dll");
				if (File.Exists(built))
					return built;
			}
			return null;
		}

		private static void ReadCommands(Host host, Action reprint)
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var parts = line.Trim().Split(' ', 2);
				var argument = parts.Length > 1 ? parts[1] : null;
				switch (parts[0])
				{
					case "quit":
						host.Looper.Quit();
						return;
					case "wait" when double.TryParse(argument, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds):
						Thread.Sleep(TimeSpan.FromSeconds(seconds));
						continue;
					case "":
						continue;
				}

				host.Looper.Dispatch(() => Run(host, parts[0], argument, reprint));
			}
			host.Looper.Quit();
		}

		private static void Run(Host host, string command, string argument, Action reprint)
		{
			var runtime = host.Runtime;
			if (runtime.Activity == null && command is "back" or "pause" or "resume" or "stop" or "start" or "destroy")
			{
				Console.WriteLine($"? {command}: no activity of the app runs (view <file> or url <address> starts one)");
				return;
			}
			switch (command)
			{
				case "back": runtime.Back(); return;
				case "pause": runtime.Pause(); return;
				case "resume": runtime.Resume(); return;
				case "stop": runtime.Stop(); return;
				case "start": runtime.Start(); return;
				case "destroy": runtime.Destroy(); return;
				case "view": host.Open(AndroidRuntime.ViewIntent(argument)); return;
				case "url": host.Open(AndroidRuntime.AppUrlIntent(argument)); return;
				case "show": reprint(); return;
				case "service":
					if (!runtime.StartService(argument))
						Console.WriteLine($"? no service {argument}");
					return;
				case "broadcast":
					var words = (argument ?? string.Empty).Split(' ', 2);
					if (words[0] == Android.Content.Intent.ActionMediaButton)
					{
						runtime.PressMediaButton();
						return;
					}
					runtime.SendBroadcast(new Android.Content.Intent(words[0], words.Length > 1 ? Android.Net.Uri.Parse(words[1]) : null));
					return;
				case "query": Console.WriteLine(Query(runtime, Android.Net.Uri.Parse(argument))); return;
				case "push":
					var message = new Android.Content.Intent("com.google.firebase.MESSAGING_EVENT");
					message.PutExtra("json", argument);
					runtime.DeliverToService(message);
					return;
				case "offer":
					Offer((argument ?? string.Empty).Split(' '));
					return;
				case "car":
					(_androidAuto ??= new AndroidAuto(runtime)).List(argument);
					return;
				case "notifications":
					foreach (var (id, notification) in runtime.Notifications)
						Console.WriteLine($"[{id}] {Field(notification, "ContentTitle")} {Field(notification, "ContentText")}".TrimEnd());
					return;
			}

			if (DeviceCommands.Run(runtime, command, argument))
				return;
			if (!int.TryParse(command, out var number))
			{
				Console.WriteLine($"? {command}: N, N text, N swipe, back, pause, resume, stop, start, destroy, view <file>, url <address>, service <Name>, broadcast <action> [uri], query <uri>, push <json>, car [id], offer <product id> <price> <currency> <period>, notifications, {DeviceCommands.Help}, show, wait S, quit");
				return;
			}

			// The numbers are those of the screen as last printed.
			var item = host.Screen.Items.FirstOrDefault(i => i.Number == number);
			if (item == null)
				Console.WriteLine($"? no control {number}");
			else if (argument == "swipe" && item.Swipe != null)
				item.Swipe();
			else if (argument != null && item.Type != null)
				item.Type(argument);
			else if (item.Tap != null)
				item.Tap();
		}

		/// <summary>The Play billing stand-in (loaded with the app) offers the product: id, price, currency, ISO 8601 period ("P1M").</summary>
		private static void Offer(string[] product)
		{
			if (product.Length != 4 || !decimal.TryParse(product[1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var price))
			{
				Console.WriteLine("? offer <product id> <price> <currency> <period>, e.g. offer monthly 39.99 PLN P1M");
				return;
			}
			const string billing = "Android.BillingClient.Api.{0}, Ralmetra.Stubs.AndroidLibs";
			var details = Activator.CreateInstance(Type.GetType(string.Format(billing, "SkuDetails"), true), product[0], (long)(price * 1_000_000), product[2], product[3], null);
			Type.GetType(string.Format(billing, "BillingClient"), true).GetMethod("Offer").Invoke(null, new[] { details });
		}

		private static object Field(Android.App.Notification notification, string name) =>
			notification.Fields.TryGetValue(name, out var value) ? value : null;

		/// <summary>The rows a provider answers for the URI, else the size of the file it opens for it.</summary>
		private static string Query(AndroidRuntime runtime, Android.Net.Uri uri)
		{
			try
			{
				var cursor = runtime.Query(uri);
				if (cursor != null)
				{
					var rows = new System.Text.StringBuilder(string.Join(" | ", cursor.GetColumnNames()));
					while (cursor.MoveToNext())
						rows.Append('\n').Append(string.Join(" | ", Enumerable.Range(0, cursor.ColumnCount).Select(cursor.GetString)));
					cursor.Close();
					return rows.ToString();
				}
				using var file = runtime.OpenFile(uri);
				return $"{uri}: {file.Length} bytes";
			}
			catch (Exception e)
			{
				return $"? {uri}: {e.Message}";
			}
		}
	}
}
