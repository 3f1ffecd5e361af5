using System;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;

namespace Ralmetra.Droid.AudioBrowser
{
	public static class PackageValidator
	{
		/// <summary>
		/// Accepts our own uid, the system uid, or any package with notification-listener access.
		/// All other callers return false.
		/// </summary>
		public static bool IsKnownCaller(Context context,
			string clientPackageName, int clientUid)
		{
			// A null context or an empty package name throws instead of returning false.
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			// Ensure the package name is not empty
			if (string.IsNullOrEmpty(clientPackageName))
				throw new ArgumentException("clientPackageName cannot be null or empty.");

			// If the client is our own app, return true
			if (clientUid == Process.MyUid())
				return true;

			// If the client is the system, return true
			if (clientUid == Process.SystemUid)
				return true;

			// Check if the client is listed as a notification listener.
			var enabledNotificationListeners =
				NotificationManagerCompat.GetEnabledListenerPackages(context);
			// The package name must match exactly.
			return enabledNotificationListeners.Contains(clientPackageName);
		}
	}
}
