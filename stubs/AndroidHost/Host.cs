// Stand-in for an Android device running one app: the main thread, MAUI's platform services, the
// app's process with its start activity, and the window that shows the activity's MAUI app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;

namespace AndroidHost
{
	public sealed class Host
	{
		public Host(Assembly app, string dataFolder)
		{
			Looper = new MainLooper();
			Runtime = new AndroidRuntime(app);
			DataFolder = dataFolder;
			Screen = new Screen(() => MauiApplication, FrontActivityPage, () => Runtime.Activity, FrontNativeFragment, () => Runtime.OverApp);
		}

		public MainLooper Looper { get; }
		public AndroidRuntime Runtime { get; }
		public Screen Screen { get; }
		public string DataFolder { get; }

		/// <summary>The MAUI application the start activity loaded (LoadApplication keeps it).</summary>
		public Microsoft.Maui.Controls.Application MauiApplication =>
			Runtime.Activity == null
				? null
				: Runtime.Activity.GetType()
					.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(p => typeof(Microsoft.Maui.Controls.Application).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
					.Select(p => (Microsoft.Maui.Controls.Application)p.GetValue(Runtime.Activity))
					.FirstOrDefault(a => a != null) ?? Microsoft.Maui.Controls.Application.Current;

		/// <summary>The page of the front activity's fragment added last (a reader's page, a panel over it), or null.</summary>
		public Microsoft.Maui.Controls.Page FrontActivityPage() => FrontActivityFragments().Select(PageOf).LastOrDefault(page => page != null);

		/// <summary>The front activity's fragment shown last when it holds no MAUI page (a native panel over the page), or null.</summary>
		public AndroidX.Fragment.App.Fragment FrontNativeFragment()
		{
			var front = FrontActivityFragments().LastOrDefault(fragment => fragment.View != null);
			return front != null && PageOf(front) == null ? front : null;
		}

		private IEnumerable<AndroidX.Fragment.App.Fragment> FrontActivityFragments() =>
			(Runtime.Activity as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager.Fragments ?? Enumerable.Empty<AndroidX.Fragment.App.Fragment>();

		private static Microsoft.Maui.Controls.Page PageOf(AndroidX.Fragment.App.Fragment fragment) =>
			fragment.GetType().GetProperty("Page")?.GetValue(fragment) as Microsoft.Maui.Controls.Page;

		/// <summary>
		/// The device comes up on the calling thread (its main thread), the app's process starts and the
		/// start activity is launched with the intent; the loaded app's window is opened as the platform does.
		/// </summary>
		public void Start(Intent launchIntent)
		{
			StartProcess();
			Open(launchIntent);
		}

		/// <summary>
		/// An intent from outside (the launcher, a VIEW from another app): the start activity is launched with it,
		/// over the running ones when some run (it hands on by the launch modes), else (the app was backed out of, or runs without its UI) anew.
		/// </summary>
		public void Open(Intent intent)
		{
			Runtime.Launch(intent);
			// The start activity may hand on to another (a splash screen does): the window opens once that has run.
			Looper.Dispatch(OpenWindow);
		}

		/// <summary>
		/// The device comes up on the calling thread and the app's process starts without its UI, as
		/// Android starts it for a service (a push message, a sync) while no activity of the app runs.
		/// </summary>
		public void StartProcess()
		{
			Looper.Prepare();
			MauiPlatform.Install(DataFolder);
			Runtime.StartProcess(DataFolder);
			Runtime.HandleRequests(action => Looper.Dispatch(action));
			Runtime.HandleBindRequests();
		}

		private void OpenWindow()
		{
			var app = MauiApplication;
			if (app == null || app.Windows.Count > 0)
				return;
			Microsoft.Maui.Controls.Application.Current ??= app;
			((Microsoft.Maui.IApplication)app).CreateWindow(null);
		}

		/// <summary>The default data folder: RALMETRA_ANDROID_DATA, else a folder under the user's local data.</summary>
		public static string DefaultDataFolder()
		{
			var fromEnvironment = Environment.GetEnvironmentVariable("RALMETRA_ANDROID_DATA");
			return string.IsNullOrEmpty(fromEnvironment)
				? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ralmetra-android")
				: fromEnvironment;
		}
	}
}
