// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.App.NotificationCompat: its builder keeps what
// the code sets and builds an Android.App.Notification that holds those values.
using Android.Content;

namespace AndroidX.Core.App
{
	public partial class NotificationCompat : Java.Lang.Object
	{
		public partial class Builder : Java.Lang.Object
		{
			public Builder(Context context)
			{
				Context = context;
			}

			public Context Context { get; }
		}
	}
}
