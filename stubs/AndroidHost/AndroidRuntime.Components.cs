// Stand-in for Android's package manager and activity manager as they route requests from outside
// the app to its manifest's components: the content providers ([ContentProvider], created when the
// process starts, before Application.OnCreate, highest InitOrder first, and published under their
// authorities), the broadcast receivers ([BroadcastReceiver] with [IntentFilter]; a media button's press), and the services
// (by class, by [Service] name, or by an [IntentFilter] action, as the system resolves the intent
// it sends a service, e.g. a push message); USB devices plugged in and out, as the USB service
// announces them.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Database;

namespace AndroidHost
{
	public sealed partial class AndroidRuntime
	{
		/// <summary>The manifest's providers: created with the application's context, their OnCreate run, then published by authority.</summary>
		private void InstallProviders()
		{
			var providers = _app.GetTypes()
				.Where(t => typeof(ContentProvider).IsAssignableFrom(t) && !t.IsAbstract)
				.Select(t => (Type: t, Entry: t.GetCustomAttribute<ContentProviderAttribute>()))
				.Where(p => p.Entry != null)
				.OrderByDescending(p => p.Entry.InitOrder);
			foreach (var (type, entry) in providers)
			{
				var provider = (ContentProvider)Create(type);
				provider.Context = Application;
				// As Android's: the provider is published whatever its OnCreate answers.
				provider.OnCreate();
				foreach (var authority in entry.Authorities)
					ContentResolver.AddProvider(authority, provider);
			}
		}

		/// <summary>The manifest's receivers with their filters: each broadcast that one matches makes a new one.</summary>
		private void RegisterReceivers()
		{
			foreach (var type in _app.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
			                                                && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null))
			{
				var filters = type.GetCustomAttributes<IntentFilterAttribute>().ToList();
				if (filters.Count == 0)
					Context.AddManifestReceiver(type, null);
				foreach (var entry in filters)
					Context.AddManifestReceiver(type, Filter(entry));
			}
		}

		private static IntentFilter Filter(IntentFilterAttribute entry)
		{
			var filter = new IntentFilter { Priority = entry.Priority };
			foreach (var action in entry.Actions ?? Array.Empty<string>())
				filter.AddAction(action);
			foreach (var scheme in (entry.DataSchemes ?? Array.Empty<string>()).Append(entry.DataScheme).Where(s => s != null))
				filter.AddDataScheme(scheme);
			return filter;
		}

		/// <summary>
		/// Starts (or hands another start command to) the app's service named by its manifest name or its
		/// class's name (`service <Name>`); false when the app has none of that name.
		/// </summary>
		public bool StartService(string name)
		{
			var type = ServiceTypes().FirstOrDefault(t => t.GetCustomAttribute<ServiceAttribute>()?.Name == name || t.Name == name || t.FullName == name);
			if (type == null)
				return false;
			StartService(new Intent(Application, type));
			return true;
		}

		/// <summary>
		/// An intent from outside the app for one of its services (a push message the system hands on):
		/// it goes to the service it names, else to the one whose intent filter lists its action; false
		/// when no service of the app takes it.
		/// </summary>
		public bool DeliverToService(Intent intent)
		{
			var type = intent.Component?.Type ?? ServiceFor(intent.Action);
			if (type == null)
				return false;
			intent.SetComponent(new ComponentName(Application, type));
			StartService(intent);
			return true;
		}

		private System.Collections.Generic.IEnumerable<Type> ServiceTypes() =>
			_app.GetTypes().Where(t => typeof(Service).IsAssignableFrom(t) && !t.IsAbstract);

		/// <summary>The app's service whose manifest filter lists the action, or null.</summary>
		private Type ServiceFor(string action) =>
			action == null ? null : ServiceTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions?.Contains(action) == true));

		/// <summary>A broadcast from outside the app (the system's, another app's): the app's receivers whose filters match get it.</summary>
		public void SendBroadcast(Intent intent) => Application.SendBroadcast(intent);

		/// <summary>A headset's play/pause button pressed: its key going down and up, each in the media button broadcast Android sends.</summary>
		public void PressMediaButton()
		{
			foreach (var action in new[] { Android.Views.KeyEventActions.Down, Android.Views.KeyEventActions.Up })
				SendBroadcast(new Intent(Intent.ActionMediaButton).PutExtra(Intent.ExtraKeyEvent, new Android.Views.KeyEvent(action, Android.Views.Keycode.MediaPlayPause)));
		}

		/// <summary>A query of a content URI, as another app (a car's media browser) makes it through its content resolver.</summary>
		public ICursor Query(Android.Net.Uri uri) => Application.ContentResolver.Query(uri, null, null, null, null);

		/// <summary>A file behind a content URI, as another app opens it through its content resolver.</summary>
		public Stream OpenFile(Android.Net.Uri uri) => Application.ContentResolver.OpenInputStream(uri);

		/// <summary>A USB device plugged into the phone: the USB manager lists it and the attach broadcast goes out with it.</summary>
		public Android.Hardware.Usb.UsbDevice AttachUsbDevice(string deviceName, int vendorId, int productId, string serialNumber, string productName, string manufacturerName)
		{
			var device = Android.Hardware.Usb.UsbManager.Attach(deviceName, vendorId, productId, serialNumber, productName, manufacturerName);
			SendBroadcast(new Intent(Android.Hardware.Usb.UsbManager.ActionUsbDeviceAttached).PutExtra(Android.Hardware.Usb.UsbManager.ExtraDevice, device));
			return device;
		}

		/// <summary>The device unplugged: it leaves the USB manager's list and the detach broadcast goes out with it.</summary>
		public void DetachUsbDevice(Android.Hardware.Usb.UsbDevice device)
		{
			Android.Hardware.Usb.UsbManager.Detach(device.DeviceName);
			SendBroadcast(new Intent(Android.Hardware.Usb.UsbManager.ActionUsbDeviceDetached).PutExtra(Android.Hardware.Usb.UsbManager.ExtraDevice, device));
		}

		/// <summary>The notifications the app shows now (the status bar's), by id.</summary>
		public System.Collections.Generic.IReadOnlyDictionary<int, Notification> Notifications =>
			((NotificationManager)Application.GetSystemService(Context.NotificationService)).Posted;
	}
}
