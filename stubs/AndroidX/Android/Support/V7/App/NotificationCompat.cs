// Stand-in for Xamarin.Android.Support.v7.AppCompat's Android.Support.V7.App.NotificationCompat: the
// support library's NotificationCompat (its Builder is AndroidX's, its MediaStyle AndroidX.Media's).
namespace Android.Support.V7.App
{
	public class NotificationCompat : AndroidX.Core.App.NotificationCompat
	{
		public class MediaStyle : AndroidX.Media.App.NotificationCompat.MediaStyle
		{
		}
	}
}
