// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.App.NotificationCompat (minimal, written by
// droid-os for 058): a builder that keeps what is set and builds an Android.App.Notification
// holding those values.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
	public partial class NotificationCompat : Java.Lang.Object
	{
		public const int PriorityMin = -2;
		public const int PriorityLow = -1;
		public const int PriorityDefault = 0;
		public const int PriorityHigh = 1;
		public const int PriorityMax = 2;

		public partial class Builder : Java.Lang.Object
		{
			readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

			public Builder(Context context, string channelId)
			{
				_fields["ChannelId"] = channelId;
			}

			Builder Set(string name, object value)
			{
				_fields[name] = value;
				return this;
			}

			public Builder SetContentTitle(string title) => Set("ContentTitle", title);
			public Builder SetContentText(string text) => Set("ContentText", text);
			public Builder SetAutoCancel(bool autoCancel) => Set("AutoCancel", autoCancel);
			public Builder SetPriority(int priority) => Set("Priority", priority);
			public Builder SetGroup(string groupKey) => Set("Group", groupKey);
			public Builder SetGroupSummary(bool isGroupSummary) => Set("GroupSummary", isGroupSummary);
			public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => Set("LargeIcon", icon);
			public Builder SetSmallIcon(int icon) => Set("SmallIcon", icon);
			public Builder SetOngoing(bool ongoing) => Set("Ongoing", ongoing);
			public Builder SetContentIntent(PendingIntent intent) => Set("ContentIntent", intent);

			public Builder SetProgress(int max, int progress, bool indeterminate)
			{
				Set("ProgressMax", max);
				Set("Progress", progress);
				return Set("ProgressIndeterminate", indeterminate);
			}

			public Notification Build() => new Notification(_fields);
		}
	}
}
