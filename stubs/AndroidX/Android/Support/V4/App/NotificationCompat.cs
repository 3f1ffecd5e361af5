// Stand-in for Xamarin.Android.Support.Compat's Android.Support.V4.App.NotificationCompat: the
// support library's NotificationCompat (its Builder is AndroidX's).
namespace Android.Support.V4.App
{
	public class NotificationCompat : AndroidX.Core.App.NotificationCompat
	{
	}
}
