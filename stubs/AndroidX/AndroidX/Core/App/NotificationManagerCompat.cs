// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.App.NotificationManagerCompat: no app on this
// machine listens to notifications.
using System.Collections.Generic;
using Android.Content;

namespace AndroidX.Core.App
{
	public partial class NotificationManagerCompat : Java.Lang.Object
	{
		public static ICollection<string> GetEnabledListenerPackages(Context context) => new HashSet<string>();
	}
}
