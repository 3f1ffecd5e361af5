// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.App.NotificationManagerCompat: the apps that listen
// to notifications are those the device's secure setting "enabled_notification_listeners" names (their
// listener components, colon-separated), as AndroidX reads it; a plain device names none.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace AndroidX.Core.App
{
	public partial class NotificationManagerCompat : Java.Lang.Object
	{
		const string EnabledNotificationListeners = "enabled_notification_listeners";

		public static ICollection<string> GetEnabledListenerPackages(Context context)
		{
			var listeners = Android.Provider.Settings.Secure.GetString(context.ContentResolver, EnabledNotificationListeners) ?? string.Empty;
			return new HashSet<string>(listeners.Split(':').Where(name => name.Length > 0).Select(name => name.Split('/')[0]));
		}
	}
}
