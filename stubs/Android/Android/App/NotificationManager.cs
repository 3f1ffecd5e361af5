// Stand-in for Mono.Android's Android.App.NotificationManager: keeps the channels created and the
// notifications posted (by tag and id, a repost replaces) until cancelled; shows nothing.
using System.Collections.Generic;
using System.Linq;

namespace Android.App
{
	public partial class NotificationManager : Java.Lang.Object
	{
		readonly Dictionary<(string Tag, int Id), Notification> _posted = new Dictionary<(string, int), Notification>();
		readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

		public static NotificationManager FromContext(Android.Content.Context context)
			=> (NotificationManager)context.GetSystemService(Android.Content.Context.NotificationService);

		public bool AreNotificationsEnabled() => true;

		public void Notify(int id, Notification notification) => Notify(null, id, notification);

		public void Notify(string tag, int id, Notification notification)
		{
			lock (_posted)
			{
				_posted[(tag, id)] = notification;
			}
		}

		public void Cancel(int id) => Cancel(null, id);

		public void Cancel(string tag, int id)
		{
			lock (_posted)
			{
				_posted.Remove((tag, id));
			}
		}

		public void CancelAll()
		{
			lock (_posted)
			{
				_posted.Clear();
			}
		}

		/// <summary>The notifications shown now, by id.</summary>
		internal IReadOnlyDictionary<int, Notification> Posted
		{
			get { lock (_posted) return _posted.ToDictionary(pair => pair.Key.Id, pair => pair.Value); }
		}

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (_channels)
			{
				_channels[channel.Id] = channel;
			}
		}

		public void DeleteNotificationChannel(string channelId)
		{
			lock (_channels)
			{
				_channels.Remove(channelId);
			}
		}

		public NotificationChannel GetNotificationChannel(string channelId)
		{
			lock (_channels)
			{
				return _channels.TryGetValue(channelId, out var channel) ? channel : null;
			}
		}

		public IList<NotificationChannel> NotificationChannels
		{
			get { lock (_channels) return _channels.Values.ToList(); }
		}
	}
}
