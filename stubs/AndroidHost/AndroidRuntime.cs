// Stand-in for Android's part in running an app (the package manager reading the manifest, the
// process start, ActivityThread): loads the app's assembly as Android installs an APK, creates the
// Application and the activity named as the app's start, calls their lifecycle and delivers
// intents. What the app does behind that is its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Android.App;
using Android.Content;
using Android.OS;

namespace AndroidHost
{
	public sealed partial class AndroidRuntime
	{
		public const string ActionOpenAppUrl = "ralmetra.android.main.OPEN_APP_URL";
		public const string AppUrlExtra = "AppUrlParam";

		private readonly Assembly _app;
		private readonly string _startActivity;
		private readonly Dictionary<Type, Service> _services = new Dictionary<Type, Service>();
		private readonly Stack<Activity> _backStack = new Stack<Activity>();
		private Action<Action> _post = action => action();
		private int _startId;

		/// <summary>The start activity is the one the manifest marks as the launcher's (MainLauncher), else the one named.</summary>
		public AndroidRuntime(Assembly app, string startActivity = "MainActivity")
		{
			_app = app;
			_startActivity = startActivity;
		}

		/// <summary>The services running now.</summary>
		public IReadOnlyCollection<Service> Services => _services.Values;

		public Application Application { get; private set; }

		/// <summary>The activity in front (the only one this host runs at a time).</summary>
		public Activity Activity { get; private set; }

		public bool IsResumed { get; private set; }

		/// <summary>
		/// The app's assembly at the path (or, when the host already holds it, that one); the assemblies
		/// beside it are found there, as Android finds them in the APK, and its native libraries in
		/// runtimes/&lt;this machine's platform and architecture&gt;/native, as Android's loader takes them
		/// from the APK's lib/&lt;ABI&gt; folder.
		/// </summary>
		public static Assembly LoadApp(string path)
		{
			var name = Path.GetFileNameWithoutExtension(path);
			var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
			if (loaded != null)
				return loaded;
			var folder = Path.GetDirectoryName(Path.GetFullPath(path));
			AssemblyLoadContext.Default.Resolving += (context, assemblyName) =>
			{
				var candidate = Path.Combine(folder, assemblyName.Name + ".dll");
				return File.Exists(candidate) ? context.LoadFromAssemblyPath(candidate) : null;
			};
			AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, libraryName) => LoadNative(folder, libraryName);
			return AssemblyLoadContext.Default.LoadFromAssemblyPath(Path.GetFullPath(path));
		}

		private static IntPtr LoadNative(string folder, string libraryName)
		{
			var os = OperatingSystem.IsWindows() ? "win" : OperatingSystem.IsMacOS() ? "osx" : "linux";
			var architecture = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
			foreach (var platform in new[] { RuntimeInformation.RuntimeIdentifier, $"{os}-{architecture}" })
			{
				var native = Path.Combine(folder, "runtimes", platform, "native");
				foreach (var file in new[] { libraryName, $"lib{libraryName}.so", $"lib{libraryName}.dylib", $"{libraryName}.dll" })
				{
					if (File.Exists(Path.Combine(native, file)) && NativeLibrary.TryLoad(Path.Combine(native, file), out var handle))
						return handle;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>The process start: the manifest's Application class is created and its OnCreate runs.</summary>
		public void StartProcess(string dataFolder)
		{
			Directory.CreateDirectory(dataFolder);
			Application.DataFolder = dataFolder;
			ResourceValues.Register(_app);
			Android.Content.Res.AssetManager.Folder = Path.Combine(Path.GetDirectoryName(_app.Location) ?? ".", "Assets");
			var type = _app.GetTypes().SingleOrDefault(t => typeof(Application).IsAssignableFrom(t) && HasAttribute(t, "Android.App.ApplicationAttribute"))
			           ?? typeof(Application);
			Application = (Application)Create(type);
			Application.Context = Application;
			ResourceValues.RegisterIdentifiers(_app, Application.PackageName);
			InstallProviders();
			RegisterReceivers();
			Application.HostCreate();
		}

		/// <summary>
		/// From now on the app's requests to start or stop services and activities are carried out,
		/// each posted to the main thread as Android does.
		/// </summary>
		public void HandleRequests(Action<Action> post)
		{
			_post = post;
			Context.ServiceStartRequested += (context, intent) => _post(() => StartService(intent));
			Context.ServiceStopRequested += (context, intent) => _post(() => StopService(intent.Component?.Type));
			Service.StopSelfRequested += service => _post(() => StopService(service.GetType()));
			Context.ActivityStartRequested += (context, intent) =>
			{
				// This device has no app that takes a message to send (no mail or messaging app): as
				// Android's, the start throws to the caller; a chooser over such a message finds no app to list;
				// its browser takes a web address to view.
				if (NoAppTakes(intent))
					throw new ActivityNotFoundException($"No Activity found to handle {intent.Action} {intent.Data}");
				if (intent.Component == null && intent.Action == Intent.ActionChooser && intent.GetParcelableExtra(Intent.ExtraIntent) is Intent inner && NoAppTakes(inner)
				    || intent.Component == null && intent.Action == Intent.ActionView && intent.Data?.Scheme is "http" or "https")
					_post(() => OpenOverApp(intent));
				else
					_post(() => StartActivity(intent));
			};
			Activity.ActivityForResultRequested += (caller, intent, requestCode) => _post(() => StartActivityForResult(caller, intent, requestCode));
			Activity.FinishRequested += activity => _post(() => Finish(activity));
		}

		private static bool NoAppTakes(Intent intent) =>
			intent.Component == null && (intent.Action == Intent.ActionSend || intent.Action == Intent.ActionSendto);

		/// <summary>
		/// What the system or another app shows over the app, by the intent that opened it, or null: the system's chooser
		/// (its sheet finding no app for the request it carries), the browser (the address it views).
		/// </summary>
		public Intent OverApp { get; private set; }

		/// <summary>The chooser's sheet or the browser comes over its caller, which pauses under it until the user backs out.</summary>
		private void OpenOverApp(Intent intent)
		{
			OverApp = intent;
			if (IsResumed)
				Pause();
		}

		/// <summary>A service of the app: created and OnCreate on its first start, then OnStartCommand for each.</summary>
		private void StartService(Intent intent)
		{
			var type = intent.Component?.Type;
			if (type == null || !typeof(Service).IsAssignableFrom(type))
				return;
			if (!_services.TryGetValue(type, out var service))
				service = CreateService(type);
			service.OnStartCommand(intent, 0, ++_startId);
		}

		/// <summary>The service's first start or bind: it is created, attached to the application and its OnCreate runs.</summary>
		private Service CreateService(Type type)
		{
			var service = (Service)Create(type);
			_services[type] = service;
			service.HostAttach(Application);
			service.HostCreate();
			return service;
		}

		private void StopService(Type type)
		{
			if (type != null && _services.Remove(type, out var service))
				service.HostDestroy();
		}

		/// <summary>
		/// Another activity of the app comes to the front; the one before waits paused and stopped on
		/// the back stack. With ClearTop, an activity of that kind on the back stack comes back and
		/// those above it finish: with SingleTop it gets the intent, else it is made anew.
		/// </summary>
		private void StartActivity(Intent intent)
		{
			var type = intent.Component?.Type;
			if (type == null || !typeof(Activity).IsAssignableFrom(type) || Activity == null)
				return;
			if (type == Activity.GetType())
			{
				Deliver(intent);
				return;
			}
			// One on the back stack comes back when asked for with ClearTop (as up navigation does) or when it is a single task:
			// those above it finish; with SingleTop or as a single task it takes the intent, else it is made anew.
			var singleTask = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == Android.Content.PM.LaunchMode.SingleTask;
			var below = intent.Flags.HasFlag(ActivityFlags.ClearTop) || singleTask ? _backStack.FirstOrDefault(a => a.GetType() == type) : null;
			if (below != null)
			{
				Destroy();
				while (_backStack.Peek() != below)
					_backStack.Pop().HostDestroy();
				Activity = _backStack.Pop();
				if (singleTask || intent.Flags.HasFlag(ActivityFlags.SingleTop))
				{
					Activity.Intent = intent;
					Activity.HostNewIntent(intent);
					Start();
					Resume();
					return;
				}
				Activity.HostDestroy();
			}
			else
			{
				if (IsResumed)
					Pause();
				Stop();
				_backStack.Push(Activity);
			}
			Activity = (Activity)Create(type);
			Activity.HostAttach(Application, intent);
			Activity.HostCreate(null);
			Start();
			Resume();
		}

		/// <summary>A finished activity is destroyed and the one below it comes back (its caller gets its result first), else none runs; one finished behind the front one only leaves the back stack.</summary>
		private void Finish(Activity activity)
		{
			var result = ResultOf(activity);
			if (activity != Activity)
			{
				if (!_backStack.Contains(activity))
					return;
				var kept = _backStack.Where(a => a != activity).Reverse().ToList();
				_backStack.Clear();
				kept.ForEach(_backStack.Push);
				activity.HostDestroy();
				result();
				return;
			}
			Destroy();
			// The last one finished: no activity of the app runs (the home screen is in front).
			Activity = _backStack.Count == 0 ? null : _backStack.Pop();
			if (Activity == null)
				return;
			Start();
			result();
			Resume();
		}

		/// <summary>
		/// The launcher's tap (or a VIEW intent from another app): the start activity is created with the intent, then OnCreate, OnStart, OnResume;
		/// while activities of the app run it is started over them as the app's own starts go (by its launch mode).
		/// </summary>
		public void Launch(Intent intent)
		{
			var activities = _app.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract).ToList();
			var type = activities.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
			           ?? activities.Single(t => t.Name == _startActivity);
			if (Activity != null)
			{
				StartActivity(intent.SetComponent(new ComponentName(Application, type)));
				return;
			}
			Activity = (Activity)Create(type);
			Activity.HostAttach(Application, intent);
			Activity.HostCreate(null);
			Start();
			Resume();
		}

		/// <summary>An intent for the running single-task activity: OnNewIntent (between a pause and a resume, as Android does).</summary>
		public void Deliver(Intent intent)
		{
			var wasResumed = IsResumed;
			if (wasResumed)
				Pause();
			Activity.Intent = intent;
			Activity.HostNewIntent(intent);
			if (wasResumed)
				Resume();
		}

		public void Start() => Activity.HostStart();

		public void Resume()
		{
			Activity.HostResume();
			IsResumed = true;
		}

		public void Pause()
		{
			Activity.HostPause();
			IsResumed = false;
		}

		public void Stop() => Activity.HostStop();

		public void Destroy()
		{
			if (IsResumed)
				Pause();
			Stop();
			Activity.HostDestroy();
		}

		/// <summary>Back: out of the chooser or the browser when it is open (the app resumes), else to the front activity.</summary>
		public void Back()
		{
			if (OverApp == null)
			{
				Activity.HostBackPressed();
				return;
			}
			OverApp = null;
			Resume();
		}

		public static Intent ViewIntent(string file) =>
			new Intent(Intent.ActionView, Android.Net.Uri.Parse("file://" + Path.GetFullPath(file)));

		public static Intent AppUrlIntent(string url)
		{
			var intent = new Intent(ActionOpenAppUrl);
			intent.PutExtra(AppUrlExtra, url);
			return intent;
		}

		public static Intent MainIntent() => new Intent(Intent.ActionMain);

		private static bool HasAttribute(Type type, string attributeName) =>
			type.GetCustomAttributes(false).Any(a => a.GetType().FullName == attributeName);

		/// <summary>Android creates Java-bound classes through their handle constructor when they have one.</summary>
		private static object Create(Type type)
		{
			var handleConstructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
			return handleConstructor != null
				? handleConstructor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer })
				: Activator.CreateInstance(type, true);
		}
	}
}
