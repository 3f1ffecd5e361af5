/*
 * Turns Kindle connection events into Android notifications once Init has run. A detach in Kindle
 * mode posts an error notification together with a group summary, and a USB attach whose vendor id
 * the device detector accepts cancels both of them. The subscriptions are kept in one
 * CompositeDisposable, and both handlers run after ObserveOnUI. The detector comes from the
 * injected container, while the notification helper is resolved from the global IoCContainer when
 * the object is constructed.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Events;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle.Events;
using Ralmetra.Mobile.Kindle.Notification;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Mobile.Kindle.Connection
{
	internal class KindleConnectionHandler : IKindleConnectionHandler
	{
		private readonly IKindleDeviceDetector _kindleDeviceDetector;
		private volatile bool _isInitialized;
		/// <summary>
		/// Group key shared by the summary and its child, so the system bundles them together.
		/// </summary>
		private const string KindleConnectionErrorNotificationGroup = "KindleConnectionErrorGroup";
		private readonly object _sync = new object();
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
		private readonly IKindleNotificationHelper _kindleNotificationHelper = IoCContainer.Instance.Resolve<IKindleNotificationHelper>();

		public KindleConnectionHandler(IContainer container)
		{
			_kindleDeviceDetector = container.Resolve<IKindleDeviceDetector>();
		}

		public void Init()
		{
			// The lock and the flag make Init idempotent. Repeated or concurrent calls subscribe
			// only once; without this, each event would raise duplicate notifications.
			lock (_sync)
			{
				if (_isInitialized)
				{
					return;
				}

				_isInitialized = true;

				EventsHub.EventsStream<KindleConnectionEvents.DeviceDetachedInKindleMode>()
					.ObserveOnUI()
					.Subscribe(_ => HandleDeviceDetached())
					.DisposeWith(_subscriptions);
				// Attach events from vendors that the detector rejects are dropped before they
				// reach the handler.
				EventsHub.EventsStream<UsbEvents.DeviceAttached>()
					.ObserveOnUI()
					.Where(x => _kindleDeviceDetector.IsValidVendorId(x.VendorId))
					.Subscribe(_ => HandleDeviceAttached())
					.DisposeWith(_subscriptions);
			}
		}

		private void HandleDeviceDetached()
		{
			ShowErrorNotification(KindleDetachedErrorNotificationId, StringResources.KindleDeviceDetachedMessage);
		}

		private void HandleDeviceAttached()
		{
			// Both ids are cleared: the detach message and the group summary that
			// ShowErrorNotification posts under ErrorNotificationId.
			_kindleNotificationHelper.Cancel(KindleDetachedErrorNotificationId);
			_kindleNotificationHelper.Cancel(ErrorNotificationId);
		}

		private static int KindleDetachedErrorNotificationId => Resource.Id.KindleDetachedErrorNotificationId;
		private static int ErrorNotificationId => Resource.Id.KindleConnectionHandlerErrorNotificationId;

		private void ShowErrorNotification(int notificationId, string title)
		{
			var notificationGroup = CreateErrorNotificationGroup();

			// The summary is posted before the child so that the child joins an existing group.
			// Posting again with the same id replaces the earlier summary, so repeated detaches
			// leave only one.
			_kindleNotificationHelper.Notify(ErrorNotificationId, notificationGroup);

			var notification = CreateErrorNotification(title);

			_kindleNotificationHelper.Notify(notificationId, notification);
		}

		/// <summary>
		/// The summary carries no title and only anchors the group, at low priority.
		/// </summary>
		private Android.App.Notification CreateErrorNotificationGroup()
		{
			return _kindleNotificationHelper.CreateGeneralNotificationBuilder()
				.SetAutoCancel(true)
				.SetPriority((int) Android.App.NotificationPriority.Low)
				.SetGroup(KindleConnectionErrorNotificationGroup)
				.SetGroupSummary(true)
				.Build();
		}

		private Android.App.Notification CreateErrorNotification(string title)
		{
			// The child holds the visible title, at minimum priority, and clears itself when
			// tapped.
			return _kindleNotificationHelper.CreateGeneralNotificationBuilder()
				.SetContentTitle(title)
				.SetAutoCancel(true)
				.SetPriority((int) Android.App.NotificationPriority.Min)
				.SetGroup(KindleConnectionErrorNotificationGroup)
				.Build();
		}
	}
}
