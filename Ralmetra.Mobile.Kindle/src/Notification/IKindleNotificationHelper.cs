/*
 * Contract for posting and cancelling Kindle notifications by id, building base notifications and
 * getting an optional large icon.
 */
using AndroidX.Core.App;
using Optional;

namespace Ralmetra.Mobile.Kindle.Notification
{
	public interface IKindleNotificationHelper
	{
		void Notify(int id, Android.App.Notification notification);

		NotificationCompat.Builder CreateGeneralNotificationBuilder();

		Option<Android.Graphics.Bitmap> GetKindleLargeIcon();

		void Cancel(int notificationId);
	}
}
