// Stand-in for Mono.Android's Android.Content.Context: the app's folders lie under
// Android.App.Application.DataFolder (files, cache, app_<name>, external storage, shared_prefs);
// system services are one plain stand-in each per process; receivers registered with a filter get
// the broadcasts whose action the filter lists, and so do the manifest's receivers (the host
// registers their classes; each broadcast makes a new one, as Android does); an intent naming its
// receiver's class goes to that manifest receiver only; activity and service starts are recorded
// for the host stand-in, which creates and runs the components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Ralmetra.AndroidHost")]
[assembly: InternalsVisibleTo("Xamarin.AndroidX")]
[assembly: InternalsVisibleTo("Ralmetra.Stubs.AndroidLibs")]

namespace Android.Content
{
	public abstract partial class Context : Java.Lang.Object
	{
		public const string AccessibilityService = "accessibility";
		public const string ActivityService = "activity";
		public const string AudioService = "audio";
		public const string BluetoothService = "bluetooth";
		public const string ClipboardService = "clipboard";
		public const string ConnectivityService = "connectivity";
		public const string InputMethodService = "input_method";
		public const string NotificationService = "notification";
		public const string PowerService = "power";
		public const string StorageService = "storage";
		public const string TelephonyService = "phone";
		public const string UsbService = "usb";
		public const string WifiService = "wifi";
		public const string WindowService = "window";

		static readonly object Sync = new object();
		static readonly Dictionary<string, Java.Lang.Object> SystemServices = new Dictionary<string, Java.Lang.Object>();
		static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
		static readonly List<(Type Receiver, IntentFilter Filter)> ManifestReceivers = new List<(Type, IntentFilter)>();
		static readonly Dictionary<string, Android.Content.Res.Resources> ResourcesByPackage = new Dictionary<string, Android.Content.Res.Resources>();

		/// <summary>Called for every StartActivity (with the starting context) and StartService; the host stand-in acts on them.</summary>
		internal static event Action<Context, Intent> ActivityStartRequested;
		internal static event Action<Context, Intent> ServiceStartRequested;
		internal static event Action<Context, Intent> ServiceStopRequested;

		/// <summary>Every start asked for, oldest first, for a host that looks afterwards.</summary>
		internal static readonly List<Intent> StartedActivities = new List<Intent>();
		internal static readonly List<Intent> StartedServices = new List<Intent>();

		protected Context() { }
		protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public virtual string PackageName => "com.ralmetra.android";

		public virtual Context ApplicationContext => Android.App.Application.Context ?? this;

		public virtual ContentResolver ContentResolver => ContentResolver.Instance;

		public virtual Java.Lang.ClassLoader ClassLoader => Java.Lang.ClassLoader.App;

		public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;

		public virtual Android.Content.Res.Resources Resources
		{
			get
			{
				lock (Sync)
				{
					if (!ResourcesByPackage.TryGetValue(PackageName, out var resources))
					{
						resources = new Android.Content.Res.Resources(this);
						ResourcesByPackage[PackageName] = resources;
					}

					return resources;
				}
			}
		}

		public virtual Android.Content.Res.AssetManager Assets => Resources.Assets;

		/// <summary>A drawable resource (the host registers the app's drawables by id; see Resources).</summary>
		public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);

		public Android.Content.Res.TypedArray ObtainStyledAttributes(int[] attrs) => ObtainStyledAttributes(null, attrs, 0, 0);

		public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
			=> new Android.Content.Res.TypedArray(null);

		public virtual Java.IO.File FilesDir => Folder("files");

		public virtual Java.IO.File CacheDir => Folder("cache");

		public virtual Java.IO.File DataDir => Folder(string.Empty);

		public virtual Java.IO.File ExternalCacheDir => ExternalFolder("cache");

		public virtual Java.IO.File GetDir(string name, FileCreationMode mode) => Folder("app_" + name);

		public virtual Java.IO.File GetFileStreamPath(string name) => new Java.IO.File(FilesDir, name);

		/// <summary>The app's folder on the primary external storage (type: a sub folder, or null for its root).</summary>
		public virtual Java.IO.File GetExternalFilesDir(string type)
			=> ExternalFolder(type == null ? "files" : Path.Combine("files", type));

		public virtual Java.IO.File[] GetExternalFilesDirs(string type) => new[] { GetExternalFilesDir(type) };

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
			=> SharedPreferences.Open(Path.Combine(Folder("shared_prefs").AbsolutePath, name + ".xml"));

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			lock (Sync)
			{
				if (!SystemServices.TryGetValue(name, out var service))
				{
					service = CreateSystemService(name, this);
					if (service != null)
					{
						SystemServices[name] = service;
					}
				}

				return service;
			}
		}

		static Java.Lang.Object CreateSystemService(string name, Context context)
		{
			switch (name)
			{
				// the system bars: 24dp status and 48dp navigation bar at the metrics' density
				case WindowService: return new Android.Views.WindowManagerImpl(new Android.Views.Display(context.Resources.DisplayMetrics, 63 + 126));
				case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
				case AccessibilityService: return new Android.Views.Accessibility.AccessibilityManager();
				case NotificationService: return new Android.App.NotificationManager();
				case StorageService: return new Android.OS.Storage.StorageManager();
				case UsbService: return new Android.Hardware.Usb.UsbManager();
				case ActivityService: return new Android.App.ActivityManager();
				case TelephonyService: return new Android.Telephony.TelephonyManager();
				case PowerService: return new Android.OS.PowerManager();
				case ClipboardService: return new ClipboardManager();
				case ConnectivityService: return new Android.Net.ConnectivityManager();
				case WifiService: return new Android.Net.Wifi.WifiManager();
				case AudioService: return new Android.Media.AudioManager();
				case LayoutInflaterService: return Android.Views.LayoutInflater.From(context);
				case LocationService: return new Android.Locations.LocationManager();
				default: return null;
			}
		}

		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			if (receiver != null)
			{
				lock (Sync)
				{
					Receivers.Add((receiver, filter, this));
				}
			}

			// As Android's: a sticky broadcast would be returned here; this device keeps none.
			return null;
		}

		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ActivityFlags flags)
			=> RegisterReceiver(receiver, filter);

		public virtual void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (Sync)
			{
				if (Receivers.RemoveAll(entry => entry.Receiver == receiver) == 0)
				{
					throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
				}
			}
		}

		/// <summary>The host registers a receiver class of the app's manifest with one of its filters (a class without filters: null).</summary>
		internal static void AddManifestReceiver(Type receiver, IntentFilter filter)
		{
			lock (Sync)
			{
				ManifestReceivers.Add((receiver, filter));
			}
		}

		/// <summary>
		/// Delivers the intent to every registered receiver whose filter matches (in order of registration),
		/// then to a new instance of each manifest receiver class one of whose filters matches; an intent
		/// that names its receiver's class reaches that manifest receiver only.
		/// </summary>
		public virtual void SendBroadcast(Intent intent)
		{
			List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> matching;
			List<Type> manifestMatching;
			var named = intent.Component;
			lock (Sync)
			{
				matching = named != null
					? new List<(BroadcastReceiver, IntentFilter, Context)>()
					: Receivers.Where(entry => entry.Filter != null && entry.Filter.Matches(intent)).ToList();
				manifestMatching = ManifestReceivers
					.Where(entry => named != null
						? entry.Receiver == named.Type || entry.Receiver.FullName == named.ClassName
						: entry.Filter != null && entry.Filter.Matches(intent))
					.Select(entry => entry.Receiver).Distinct().ToList();
			}

			foreach (var entry in matching)
			{
				entry.Receiver.OnReceive(entry.Context, intent);
			}

			foreach (var type in manifestMatching)
			{
				((BroadcastReceiver)Activator.CreateInstance(type, true)).OnReceive(ApplicationContext, intent);
			}
		}

		/// <summary>The stand-in grants every permission and delivers in SendBroadcast's order.</summary>
		public virtual void SendOrderedBroadcast(Intent intent, string receiverPermission)
		{
			SendBroadcast(intent);
		}

		public virtual void StartActivity(Intent intent)
		{
			lock (Sync)
			{
				StartedActivities.Add(intent);
			}

			ActivityStartRequested?.Invoke(this, intent);
		}

		public virtual ComponentName StartService(Intent intent)
		{
			lock (Sync)
			{
				StartedServices.Add(intent);
			}

			ServiceStartRequested?.Invoke(this, intent);
			return intent.Component;
		}

		public virtual ComponentName StartForegroundService(Intent intent) => StartService(intent);

		public virtual bool StopService(Intent intent)
		{
			ServiceStopRequested?.Invoke(this, intent);
			return true;
		}

		Java.IO.File ExternalFolder(string relative)
		{
			var path = Path.Combine(Android.OS.Storage.StorageManager.Primary.Directory.Path, "Android", "data", PackageName, relative);
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		static Java.IO.File Folder(string relative)
		{
			var path = Path.Combine(Android.App.Application.DataFolder, relative);
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}
	}
}
