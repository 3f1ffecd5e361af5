// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.App.NotificationCompat: its builder keeps what
// the code sets and builds an Android.App.Notification that holds those values (nothing is shown).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace AndroidX.Core.App
{
	public partial class NotificationCompat : Java.Lang.Object
	{
		public const int PriorityMin = -2;
		public const int VisibilityPublic = 1;

		public partial class Builder : Java.Lang.Object
		{
			readonly Dictionary<string, object> _fields = new Dictionary<string, object>();
			readonly List<Action> _actions = new List<Action>();

			public Builder(Context context) { }

			public Builder(Context context, string channelId)
			{
				_fields["ChannelId"] = channelId;
			}

			Builder Set(string name, object value)
			{
				_fields[name] = value;
				return this;
			}

			public Builder SetSmallIcon(int icon) => Set("SmallIcon", icon);
			public Builder SetLargeIcon(Bitmap icon) => Set("LargeIcon", icon);
			public Builder SetChannelId(string channelId) => Set("ChannelId", channelId);
			public Builder SetContentTitle(string title) => Set("ContentTitle", title);
			public Builder SetContentText(string text) => Set("ContentText", text);
			public Builder SetContentIntent(PendingIntent intent) => Set("ContentIntent", intent);
			public Builder SetDeleteIntent(PendingIntent intent) => Set("DeleteIntent", intent);
			public Builder SetVisibility(int visibility) => Set("Visibility", visibility);
			public Builder SetPriority(int priority) => Set("Priority", priority);
			public Builder SetColorized(bool colorized) => Set("Colorized", colorized);
			public Builder SetGroup(string groupKey) => Set("Group", groupKey);
			public Builder SetGroupSummary(bool isGroupSummary) => Set("GroupSummary", isGroupSummary);
			public Builder SetAutoCancel(bool autoCancel) => Set("AutoCancel", autoCancel);
			public Builder SetWhen(long when) => Set("When", when);
			public Builder SetShowWhen(bool show) => Set("ShowWhen", show);
			public Builder SetUsesChronometer(bool usesChronometer) => Set("UsesChronometer", usesChronometer);
			public Builder SetExtras(Bundle extras) => Set("Extras", extras);
			public Builder SetStyle(Style style) => Set("Style", style);

			public Builder SetProgress(int max, int progress, bool indeterminate)
			{
				_fields["ProgressMax"] = max;
				_fields["Progress"] = progress;
				return Set("ProgressIndeterminate", indeterminate);
			}

			public Builder AddAction(int icon, string title, PendingIntent intent)
			{
				_actions.Add(new Action(icon, title, intent));
				return this;
			}

			public Notification Build()
			{
				var fields = new Dictionary<string, object>(_fields) { ["Actions"] = new List<Action>(_actions) };
				return new Notification(fields);
			}
		}

		/// <summary>A button of a notification: its icon, title and the intent a tap sends.</summary>
		public partial class Action : Java.Lang.Object
		{
			public Action(int icon, string title, PendingIntent intent)
			{
				Icon = icon;
				Title = title;
				ActionIntent = intent;
			}

			public int Icon { get; }
			public string Title { get; }
			public PendingIntent ActionIntent { get; }
		}

		public abstract partial class Style : Java.Lang.Object
		{
		}
	}
}
