// Stand-in for Mono.Android's Android.App.Notification: a built notification keeps what its builder set.
using System.Collections.Generic;

namespace Android.App
{
	public partial class Notification : Java.Lang.Object
	{
		public Notification() { }

		public Notification(IDictionary<string, object> fields)
		{
			Fields = new Dictionary<string, object>(fields);
		}

		/// <summary>The values the builder set (title, text, group, progress...), by the builder's setter name.</summary>
		public IDictionary<string, object> Fields { get; } = new Dictionary<string, object>();

		public string ChannelId => Fields.TryGetValue("ChannelId", out var value) ? value as string : null;
	}
}
