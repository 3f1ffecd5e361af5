/*
 * Keeps audio-file downloads running as a foreground service built on the download manager
 * library's base service, which is given the audio download manager resolved from the IoC
 * container. Each start posts a progress notification and subscribes to two streams from the file
 * notification service. Download updates rebuild that notification, and an empty queue takes the
 * service out of foreground and stops it. Both subscriptions are disposed on destroy.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Ralmetra.Android.AudioPlayer;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Helpers;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Mobile.AudioPlayer.Notification;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Reader.Native.Platforms.Monodroid;

namespace Ralmetra.Services
{
	[Service(Name = "ralmetra.services.FileDownloadManagerService")]
	public class FileDownloadManagerService : Daltevan.DownloadManager.Android.BaseAndroidDownloadManagerService<IAudioFilesDownloadManager, AudioFileDownloadItem>
	{
		private IDisposable _downloadNotificationSubscription;
		private IDisposable _queueEmptySubscription;

		private string Tag => GetType().ToString();

		private static INotificationHelper NotificationHelper => IoCContainer.Instance.Resolve<INotificationHelper>();

		private static INotificationIdProvider NotificationIdProvider => IoCContainer.Instance.Resolve<INotificationIdProvider>();

		private static IAudioFilesDownloadManager AudioFilesDownloadManager => IoCContainer.Instance.Resolve<IAudioFilesDownloadManager>();

		private static IFileNotificationService FileNotificationService => IoCContainer.Instance.Resolve<IFileNotificationService>();

		private static IScheduleProvider ScheduleProvider => IoCContainer.Instance.Resolve<IScheduleProvider>();

		private static ILogService LogService => IoCContainer.Instance.Resolve<ILogService>();

		private static int NotificationId => NotificationIdProvider.AudioFileDownloadNotification;

		/// <summary>
		/// Hook through which the base service obtains its manager; here it is the IoC-resolved
		/// instance.
		/// </summary>
		protected override IAudioFilesDownloadManager OnDownloadManagerRequested() => AudioFilesDownloadManager;

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			// Goes foreground on every start; each start also adds new subscriptions, and the
			// earlier ones are disposed before being replaced.
			StartForeground(NotificationId, BuildNotification());

			_downloadNotificationSubscription?.Dispose();
			_queueEmptySubscription?.Dispose();

			_downloadNotificationSubscription = 
				FileNotificationService.AudioFilesDownloadNotificationStream
				.Subscribe(_ => UpdateNotification());

			// SubscribeOn only chooses where the subscription is made; the stop callback runs
			// wherever QueueEmptyStream emits. Errors are only logged.
			_queueEmptySubscription =
				FileNotificationService.QueueEmptyStream
				.SubscribeOn(ScheduleProvider.CurrentThread)
				.Subscribe(_ =>
					{
						LogService.Debug(Tag, "OnStartCommand QueueEmptyStream");
						StopForeground(true);
						StopSelf();
					},
					e =>
					{
						LogService.Debug(Tag, e.ToString());
					});

			return base.OnStartCommand(intent, flags, startId);
		}

		/// <summary>
		/// Disposing before StopForeground and base teardown keeps emissions from rebuilding the
		/// notification or calling StopSelf during destruction.
		/// </summary>
		public override void OnDestroy()
		{
			_downloadNotificationSubscription?.Dispose();
			_downloadNotificationSubscription = null;

			_queueEmptySubscription?.Dispose();
			_queueEmptySubscription = null;
			StopForeground(true);
			base.OnDestroy();
		}

		/// <summary>
		/// Shows determinate progress only while the current item is in the download queue. For
		/// example, a DownloadProgress of 40 draws the bar at 40 of 100 with the item's title as
		/// text. Otherwise the bar is indeterminate and the text is empty.
		/// </summary>
		private Notification BuildNotification()
		{
			var currentItem = AudioFilesDownloadManager.CurrentItem;

			var title = StringResources.NotificationTitleDownloadingAudioChapter;
			var subtitle = string.Empty;

			var notificationBuilder = NotificationHelper.CreateGeneralNotificationBuilder();
			if (currentItem?.IsInDownloadQueue == true)
			{
				subtitle = currentItem.Dto?.Title ?? string.Empty;
				notificationBuilder.SetProgress(100, currentItem.DownloadProgress, false);
			}
			else
			{
				// indeterminate horizontal progress bar
				// https://developer.android.com/guide/topics/ui/notifiers/notifications
				notificationBuilder.SetProgress(0, 0, true);
			}

			notificationBuilder.SetContentTitle(title);
			notificationBuilder.SetContentText(subtitle);
			notificationBuilder.SetAutoCancel(false);

			if (!DeviceHardwareUtils.IsInkBookExplore && !DeviceHardwareUtils.IsInkBookCalypso)
				notificationBuilder.SetPriority((int) NotificationPriority.Min);

			return notificationBuilder.Build();
		}

		private void UpdateNotification()
		{
			var notification = BuildNotification();

			if (notification == null)
				return;

			// Posting under the foreground notification's id replaces it in place instead of
			// adding a second notification.
			NotificationHelper.Manager.Notify(NotificationId, notification);
		}

	}
}
