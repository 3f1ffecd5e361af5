/*
 * Exposes the notification channel ids, the small icon resource ids and the NotificationManager.
 * It also creates NotificationCompat builders for the general and push channels, and Notify posts
 * a built notification under an integer id.
 */
using Android.App;
using Android.Support.V7.App;

namespace Ralmetra.Helpers
{
    public interface INotificationHelper
    {
        string GeneralChannelId { get; }

        string PushChannelId { get; }

        string PlaybackChannelId { get; }

        int DefaultBWSmallIconResId { get; }

        int DefaultColorSmallIconResId { get; }

        NotificationManager Manager { get; }

        int DefaultSmallIconResId { get; }

        bool ShouldUseBWIcon { get; }

        NotificationCompat.Builder CreateGeneralNotificationBuilder();

        NotificationCompat.Builder CreatePushNotificationBuilder();

        void Notify(int id, NotificationCompat.Builder builder);
    }
}
