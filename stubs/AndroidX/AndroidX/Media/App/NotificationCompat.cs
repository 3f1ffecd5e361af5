// Stand-in for Xamarin.AndroidX.Media's AndroidX.Media.App.NotificationCompat styles: a media style
// keeps its session token, compact-view actions and cancel button.
using Android.App;
using Android.Support.V4.Media.Session;

namespace AndroidX.Media.App
{
	public partial class NotificationCompat : Java.Lang.Object
	{
		public partial class MediaStyle : AndroidX.Core.App.NotificationCompat.Style
		{
			public MediaSessionCompat.Token MediaSessionToken { get; private set; }
			public int[] ActionsInCompactView { get; private set; } = new int[0];
			public bool ShowCancelButton { get; private set; }
			public PendingIntent CancelButtonIntent { get; private set; }

			public MediaStyle SetMediaSession(MediaSessionCompat.Token token)
			{
				MediaSessionToken = token;
				return this;
			}

			public MediaStyle SetShowActionsInCompactView(params int[] actions)
			{
				ActionsInCompactView = actions;
				return this;
			}

			public MediaStyle SetShowCancelButton(bool show)
			{
				ShowCancelButton = show;
				return this;
			}

			public MediaStyle SetCancelButtonIntent(PendingIntent pendingIntent)
			{
				CancelButtonIntent = pendingIntent;
				return this;
			}
		}

		public partial class DecoratedMediaCustomViewStyle : MediaStyle
		{
		}
	}
}
