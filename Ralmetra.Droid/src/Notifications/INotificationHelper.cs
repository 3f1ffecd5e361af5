/*
 * Android notification operations: builders for general and push notifications, posting either a
 * finished notification or a builder under an id, and cancelling by an id named after a
 * publication.
 */
using Android.App;
using AndroidX.Core.App;

namespace Ralmetra.Droid.Notifications
{
	public interface INotificationHelper
	{
		void Notify(int id, Notification notification);

		NotificationCompat.Builder CreateGeneralNotificationBuilder();

		NotificationCompat.Builder CreatePushNotificationBuilder();

		void Notify(int id, NotificationCompat.Builder builder);

		void Cancel(int publicationRemoteId);
	}
}
