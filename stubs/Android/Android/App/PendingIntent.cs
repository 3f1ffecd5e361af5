// Stand-in for Mono.Android's Android.App.PendingIntent: an intent kept to be sent later on the
// sender's behalf; Send delivers it as its kind says (broadcast, service start, activity start).
using Android.Content;

namespace Android.App
{
	public partial class PendingIntent : Java.Lang.Object
	{
		public enum Kind { Activity, Broadcast, Service }

		PendingIntent(Context context, int requestCode, Intent intent, PendingIntentFlags flags, Kind kind)
		{
			Context = context;
			RequestCode = requestCode;
			Intent = intent;
			Flags = flags;
			IntentKind = kind;
		}

		public Context Context { get; }
		public int RequestCode { get; }
		public Intent Intent { get; }
		public PendingIntentFlags Flags { get; }
		public Kind IntentKind { get; }

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
			=> new PendingIntent(context, requestCode, intent, flags, Kind.Activity);

		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
			=> new PendingIntent(context, requestCode, intent, flags, Kind.Broadcast);

		public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
			=> new PendingIntent(context, requestCode, intent, flags, Kind.Service);

		public void Send()
		{
			switch (IntentKind)
			{
				case Kind.Broadcast:
					Context.SendBroadcast(Intent);
					break;
				case Kind.Service:
					Context.StartService(Intent);
					break;
				default:
					Context.StartActivity(Intent);
					break;
			}
		}
	}
}
