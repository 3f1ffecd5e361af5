// Stand-in for Android's part in media browsing: the activity manager's service binding (a bind
// creates the service when it asks to, hands the service's OnBind binder to the connection on the
// main thread; a service that only binds made is destroyed when its last connection goes), the
// package manager's lookup of a service by the action its manifest filter lists, and other apps on
// the device that bind to the app's services (a car's media app such as Android Auto, with its own
// package and user id, and notification access as its installation gives it).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace AndroidHost
{
	public sealed partial class AndroidRuntime
	{
		public const string AndroidAutoPackage = "com.google.android.projection.gearhead";
		private const string AndroidAutoNotificationListener = AndroidAutoPackage + "/com.google.android.gearhead.notifications.SharedNotificationListenerService";
		private const string EnabledNotificationListeners = "enabled_notification_listeners";

		private readonly Dictionary<IServiceConnection, Type> _bindings = new Dictionary<IServiceConnection, Type>();
		/// <summary>The services a bind created, with the number of starts asked for until then.</summary>
		private readonly Dictionary<Type, int> _createdByBind = new Dictionary<Type, int>();
		private bool _bindsHandled;
		private Context _androidAuto;

		/// <summary>From now on binds to the app's services are carried out (each posted to the main thread, as Android does).</summary>
		public void HandleBindRequests()
		{
			if (_bindsHandled)
				return;
			_bindsHandled = true;
			Context.ServiceBindRequested += BindService;
			Context.ServiceUnbindRequested += (context, connection) => _post(() => UnbindService(connection));
		}

		/// <summary>The app's service whose manifest filter lists the action (the package manager's queryIntentServices), or null.</summary>
		public ComponentName FindService(string action)
		{
			var type = ServiceFor(action);
			return type == null ? null : new ComponentName(Application, type);
		}

		/// <summary>
		/// Android Auto installed beside the app (once): its context (its own package and the user id
		/// the installation after the app's gets) and its notification access, which lets the app's
		/// media browser service take it for a known caller.
		/// </summary>
		public Context InstallAndroidAuto()
		{
			if (_androidAuto != null)
				return _androidAuto;
			var listeners = Android.Provider.Settings.Secure.GetString(Application.ContentResolver, EnabledNotificationListeners);
			if (listeners == null || !listeners.Split(':').Contains(AndroidAutoNotificationListener))
				Android.Provider.Settings.Put(EnabledNotificationListeners,
					string.IsNullOrEmpty(listeners) ? AndroidAutoNotificationListener : listeners + ":" + AndroidAutoNotificationListener);
			return _androidAuto = new OtherApp(AndroidAutoPackage, Android.OS.Process.MyUid() + 1);
		}

		private bool BindService(Context client, Intent intent, IServiceConnection connection, Bind flags)
		{
			var type = intent.Component?.Type ?? ServiceFor(intent.Action);
			if (type == null || !typeof(Service).IsAssignableFrom(type))
				return false;
			_post(() =>
			{
				if (!_services.TryGetValue(type, out var service))
				{
					if (!flags.HasFlag(Bind.AutoCreate))
						return;
					_createdByBind[type] = Context.StartedServices.Count;
					service = CreateService(type);
				}
				_bindings[connection] = type;
				connection.OnServiceConnected(new ComponentName(Application, type), service.OnBind(intent));
			});
			return true;
		}

		private void UnbindService(IServiceConnection connection)
		{
			if (!_bindings.Remove(connection, out var type) || _bindings.ContainsValue(type))
				return;
			// A service that binds made and nobody started goes with its last connection.
			if (_createdByBind.Remove(type, out var startsBefore)
			    && !Context.StartedServices.Skip(startsBefore).Any(started => started.Component?.Type == type))
				StopService(type);
		}

		/// <summary>Another app's context: its own package and user id.</summary>
		private sealed class OtherApp : ContextWrapper
		{
			private readonly int _uid;

			public OtherApp(string packageName, int uid)
			{
				PackageName = packageName;
				_uid = uid;
			}

			public override string PackageName { get; }

			public override Android.Content.PM.ApplicationInfo ApplicationInfo =>
				new Android.Content.PM.ApplicationInfo { PackageName = PackageName, Uid = _uid };
		}
	}
}
