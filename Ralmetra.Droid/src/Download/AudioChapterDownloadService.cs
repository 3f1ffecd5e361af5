/*
 * Runs an Android foreground service that keeps one download notification current while audiobooks
 * and their chapters download. The static starters pack an action name and an optional id into an
 * intent. OnStartCommand parses that id into a ServiceAction for PublishActionRequest, and the
 * HandleAction override routes it to a handler. The handler reads the publication or chapter
 * through a Realm repository and shows a notification via StartForeground. The first successful
 * StartForeground subscribes to the queue-empty signal, which later stops the service through
 * TurnOff. Chapter progress is pushed into the same notification, with repeated updates spaced
 * more than LastProgressUpdateThreshold milliseconds apart.
 */
namespace Ralmetra.Droid.Download
{
	using System;
	using System.Linq;
	using System.Reactive;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.Threading.Tasks;

	using global::Android.App;
	using global::Android.Content;
	using global::Android.Graphics;
	using global::Android.OS;

	using AndroidX.Core.Content;

	using Ralmetra.Core.Utils.Client.Extensions;
	using Ralmetra.Droid.Background;
	using Ralmetra.Droid.Notifications;
	using Ralmetra.Droid.UI;
	using Ralmetra.Mobile.Db.Audio;
	using Ralmetra.Mobile.Db.Audio.Models;
	using Ralmetra.Mobile.Db.DataAccess;
	using Ralmetra.Mobile.Db.Publications;
	using Ralmetra.Mobile.Db.Publications.Models;
	using Ralmetra.Mobile.IoC;
	using Ralmetra.Mobile.Localization;
	using Ralmetra.Mobile.Sync;
	using Ralmetra.Mobile.Sync.Download;
	using Ralmetra.Mobile.Sync.Download.Publication.Audio;
	using Ralmetra.Mobile.Sync.Errors;

	using Optional;
	using Optional.Linq;

	using AToolbar = AndroidX.AppCompat.Widget.Toolbar;
	using NotificationCompat = AndroidX.Core.App.NotificationCompat;
	using Realm = Realms.Realm;
	using R = global::Android.Resource;
	using Notification = global::Android.App.Notification;

	/// <summary>Audio chapter downlad service.</summary>
	[Service(Name = "ralmetra.services.AudioChapterDownloadService")]
	public class AudioChapterDownloadService : AppIniterAwareService
	{
		/// <summary>
		/// Intent action names. HandleAction matches them exactly, and any other non-empty action
		/// makes it throw.
		/// </summary>
		private const string DownloadStartAction = "DownloadStart";

		private const string AudiobookDownloadBeginAction = "AudiobookDownloadBegin";

		private const string AudioChapterDownloadBeginAction = "AudioChapterDownloadBegin";

		private const string BreakDownloadAction = "BreakDownload";

		private const string ConnectionLostAction = "ConnectionLost";

		private const string WifiConnectionLostAction = "WifiConnectionLost";

		/// <summary>
		/// Extra key for the publication or audiobook id. OnStartCommand reads it before
		/// AudioChapterId.
		/// </summary>
		private const string PublicationId = "PublicationId";

		/// <summary>
		/// Extra key for a chapter id. OnStartCommand reads it only when the PublicationId extra is
		/// missing or does not parse as a Guid.
		/// </summary>
		private const string AudioChapterId = "AudioChapterId";

		/// <summary>
		/// Every download notification joins this group.
		/// </summary>
		private const string NotificationGroup = "AudioDownloadGroup";

		/// <summary>
		/// Minimum gap in milliseconds between two progress redraws for the same notification id.
		/// </summary>
		private const int LastProgressUpdateThreshold = 500;

		/// <summary>
		/// Holds the progress subscription for the current chapter. Assigning a new one disposes
		/// the previous one, so only one chapter drives the notification.
		/// </summary>
		private readonly SerialDisposable _progressSubscription = new SerialDisposable();

		/// <summary>
		/// Time and id of the last progress redraw. UpdateProgress uses them to throttle, and both
		/// progress paths set them.
		/// </summary>
		private Option<DateTimeOffset> _lastProgressUpdate = Option.None<DateTimeOffset>();

		private Option<int> _lastUpdatedId = Option.None<int>();

		/// <summary>
		/// Written under Sync. TurnOff reads it to decide whether StopForeground is needed.
		/// </summary>
		private volatile bool _isForeground;

		/// <summary>
		/// Created by the first successful StartForeground and cleared in OnDestroy. While it holds
		/// a value, later StartForeground calls do not subscribe again.
		/// </summary>
		private Option<IDisposable> _queueEmptyDisposable;

		private IConnectivity _connectivity;

		private INotificationHelper _notificationHelper;

		private IRealmFactory _realmFactory;

		private IAudioDownloadService _audioDownloadService;

		private IGsmPermissionService _gsmPermissionService;

		/// <summary>Initializes a new instance of the service.</summary>
		/// <param name="javaReference">Object reference owned by Android.</param>
		/// <param name="transfer">How to transfer ownership of the native JNI object reference.</param>
		public AudioChapterDownloadService(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		/// <summary>Initializes a new instance of the service.</summary>
		public AudioChapterDownloadService()
		{
		}

		/// <inhertdoc/>
		protected override int NotificationId => 6;

		/// <summary>
		/// Log tag for the static starters, which have no instance to log through.
		/// </summary>
		private static string Tag => typeof(AudioChapterDownloadService).ToString();

		/// <summary>Downloading started.</summary>
		/// <param name="context">The context.</param>
		public static void DownloadStarted(Context context)
		{
			// Android expects a service started with StartForegroundService to call
			// StartForeground shortly afterwards. Each starter below starts the service this way.
			Tag.LogTrace("DownloadStarted");
			var intent = new Intent(context, typeof(AudioChapterDownloadService));
			intent.SetAction(DownloadStartAction);
			ContextCompat.StartForegroundService(context, intent);
		}

		/// <summary>Starts audiobook download.</summary>
		/// <param name="context">The context.</param>
		/// <param name="localId">The local Id.</param>
		public static void AudiobookDownloadStart(Context context, Guid localId)
		{
			Tag.LogTrace($"{nameof(AudiobookDownloadStart)} {nameof(localId)}={localId}");
			var intent = new Intent(context, typeof(AudioChapterDownloadService));
			intent.SetAction(AudiobookDownloadBeginAction);
			var extra = new Bundle();
			// The Guid travels as a string extra, and OnStartCommand turns it back into a Guid.
			extra.PutString(PublicationId, localId.ToString());
			intent.PutExtras(extra);
			ContextCompat.StartForegroundService(context, intent);
		}

		/// <summary>Starts audio chapter download.</summary>
		/// <param name="context">The context.</param>
		/// <param name="localId">The local Id.</param>
		public static void AudioChapterDownloadStart(Context context, Guid localId)
		{
			Tag.LogTrace($"{nameof(AudioChapterDownloadStart)} {nameof(localId)}={localId}");
			var intent = new Intent(context, typeof(AudioChapterDownloadService));
			intent.SetAction(AudioChapterDownloadBeginAction);
			var extra = new Bundle();
			// Uses the AudioChapterId key, so OnStartCommand falls back to it because
			// PublicationId is absent.
			extra.PutString(AudioChapterId, localId.ToString());
			intent.PutExtras(extra);
			ContextCompat.StartForegroundService(context, intent);
		}

		/// <summary>Called on connection lost.</summary>
		/// <param name="context">The context.</param>
		/// <param name="localId">The local identifier.</param>
		public static void ConnectionLost(Context context, Guid localId)
		{
			Tag.LogTrace($"{ConnectionLostAction} {nameof(localId)}={localId}");
			var intent = new Intent(context, typeof(AudioChapterDownloadService));
			intent.SetAction(ConnectionLostAction);
			var extra = new Bundle();
			// Stored under PublicationId, so the id is treated as a publication when the action is
			// handled.
			extra.PutString(PublicationId, localId.ToString());
			intent.PutExtras(extra);
			ContextCompat.StartForegroundService(context, intent);
		}

		/// <summary>Called on connection lost because wifi only.</summary>
		/// <param name="context">The context.</param>
		/// <param name="localId">The local identifier.</param>
		public static void WifiConnectionLost(Context context, Guid localId)
		{
			Tag.LogTrace($"{WifiConnectionLostAction} {nameof(localId)}={localId}");
			var intent = new Intent(context, typeof(AudioChapterDownloadService));
			intent.SetAction(WifiConnectionLostAction);
			var extra = new Bundle();
			// This id is looked up as an audiobook in HandleWifiConnectionLost.
			extra.PutString(PublicationId, localId.ToString());
			intent.PutExtras(extra);
			ContextCompat.StartForegroundService(context, intent);
		}

		/// <summary>
		/// Opens the audio screen with askForGsmDownload set, so the user can allow a mobile-data
		/// download. Request code 1 keeps it apart from the cancel intent (code 0). UpdateCurrent
		/// replaces the extras of an existing matching PendingIntent, so the latest id wins.
		/// </summary>
		private static PendingIntent PlayerAskDownloadOnGsmIntent(Context context, Guid localId)
		{
			var intent = DroidNativeNavigationService.BuildAudioNavigationIntent(
				context,
				localId,
				askForGsmDownload: true);
			return PendingIntent.GetActivity(
				context,
				1,
				intent,
				PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
		}

		/// <summary>
		/// Pending intent behind the Cancel button. It sends BreakDownloadAction back to this
		/// service.
		/// </summary>
		private static PendingIntent BreakDownloadIntent(Context context)
		{
			var intent = new Intent(context, typeof(AudioChapterDownloadService));
			intent.SetAction(BreakDownloadAction);
			return PendingIntent.GetService(
				context,
				0,
				intent,
				PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
		}

		/// <inhertdoc/>
		public override IBinder OnBind(Intent intent)
		{
			// Binding is not supported. Clients only start the service with intents.
			return null;
		}

		/// <inhertdoc/>
		public override void OnDestroy()
		{
			this.LogDebug($"{nameof(OnDestroy)}");
			// Ends the queue-empty subscription and resets the option, so a later StartForeground
			// would subscribe again.
			_queueEmptyDisposable.MatchSome(_ => _.Dispose());
			_queueEmptyDisposable = Option.None<IDisposable>();
			base.OnDestroy();
			// Assigning Disposable.Empty disposes any active chapter progress subscription.
			_progressSubscription.Disposable = Disposable.Empty;
		}

		/// <inhertdoc/>
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			// A null intent is logged with an empty action.
			this.LogTrace($"OnStartCommand action: {intent.SomeNotNull().Map(_ => _.Action).ValueOr(string.Empty)}");
			// Intents that are null or have no action are ignored, and nothing is published.
			intent.SomeNotNull()
				.Where(_ => !string.IsNullOrEmpty(_.Action))
				.MatchSome(startIntent =>
					{
						// TryParse leaves guid as Guid.Empty when the extra is missing or
						// malformed, and that empty value triggers the fallback.
						Guid.TryParse(startIntent.GetStringExtra(PublicationId), out var guid);
						if (guid == Guid.Empty)
						{
							Guid.TryParse(startIntent.GetStringExtra(AudioChapterId), out guid);
						}

						// Guid.Empty becomes None. Id-based handlers then do nothing, because
						// HandleAction uses MatchSome.
						PublishActionRequest(new ServiceAction(startIntent.Action, guid.SomeWhen(id => id != Guid.Empty)));
					});

			// NotSticky: Android does not recreate the service after it is killed, so no
			// null-intent restart is expected here.
			return StartCommandResult.NotSticky;
		}

		/// <inhertdoc/>
		protected override void ResolveDependencies()
		{
			// Dependencies come from the container instead of the constructor, because Android
			// creates the service.
			_connectivity = IoCContainer.Instance.Resolve<IConnectivity>();
			_notificationHelper = IoCContainer.Instance.Resolve<INotificationHelper>();
			_realmFactory = IoCContainer.Instance.Resolve<IRealmFactory>();
			_audioDownloadService = IoCContainer.Instance.Resolve<IAudioDownloadService>();
			_gsmPermissionService = IoCContainer.Instance.Resolve<IGsmPermissionService>();
		}

		/// <inhertdoc/>
		protected override void HandleAction(ServiceAction serviceAction)
		{
			string action = serviceAction.Action;
			this.LogDebug($"{nameof(HandleAction)} {action}");
			// Actions with an id run their handler only when the id is present. DownloadStart and
			// BreakDownload ignore the id.
			switch (action)
			{
				case DownloadStartAction:
					OnDownloadStarted();
					break;

				case AudiobookDownloadBeginAction:
					serviceAction.DocumentId.MatchSome(OnAudiobookDownloadBegin);
					break;

				case AudioChapterDownloadBeginAction:
					serviceAction.DocumentId.MatchSome(OnAudioChapterDownloadBegin);
					break;

				case BreakDownloadAction:
					OnBreakDownloadRequested();
					break;
				case WifiConnectionLostAction:
					serviceAction.DocumentId.MatchSome(OnWifiConnectionLost);
					break;
				case ConnectionLostAction:
					serviceAction.DocumentId.MatchSome(OnConnectionLost);
					break;

				// An action that is not one of the constants above is an error, not silently
				// dropped.
				default: throw new InvalidOperationException("Unknown intent action: " + action);
			}
		}

		private void OnConnectionLost(Guid localId)
		{
			this.LogTrace($"{nameof(OnConnectionLost)} {nameof(localId)}={localId}");
			// WithRealm supplies the Realm, and HandleConnectionLost receives it together with
			// localId.
			this.WithRealm(HandleConnectionLost, localId);
		}

		private void HandleConnectionLost(Realm realm, Guid guid)
		{
			// With a known publication, shows its title and the connection-lost text without a
			// progress bar. Otherwise falls back to the generic error title.
			_realmFactory.UseRepository<IPublicationRepository>(
				realm,
				repo =>
					{
						var publicationOption = repo.GetPublicationById(guid);
						publicationOption.Match(
							publication =>
								{
									var notification = CreateDownloadNotification(
										NotificationId,
										GetDownloadingBookTitle(publication.Title),
										StringResources.OnConnectionLost.Some(),
										Option.None<int>(),
										false);
									StartForeground(notification);
								},
							OnConnectionLost);
					});
		}

		private void OnConnectionLost()
		{
			this.LogTrace($"{nameof(OnConnectionLost)}");
			// Builds and shows the notification while holding Sync. StartForeground takes the same
			// lock again, and C# locks are re-entrant.
			lock (Sync)
			{
				var notification = CreateDownloadNotification(
					NotificationId,
					StringResources.BookDownloadErrorTitle,
					StringResources.OnConnectionLost.Some(),
					Option.None<int>(),
					false);
				StartForeground(notification);
			}
		}

		private void OnWifiConnectionLost(Guid localId)
		{
			this.LogTrace($"{nameof(OnWifiConnectionLost)} {nameof(localId)}={localId}");
			this.WithRealm(HandleWifiConnectionLost, localId);
		}

		private void HandleWifiConnectionLost(Realm realm, Guid localId)
		{
			_realmFactory.UseRepository<IPublicationRepository>(
				realm,
				repo =>
					{
						// Looks up an audiobook, not a generic publication, because it needs
						// LinkedEbook.
						var audiobookOption = repo.GetAudiobookById(localId);
						audiobookOption.Match(
							audio =>
								{
									// Tapping leads to the linked ebook when one exists and is not
									// trashed, and to the audiobook otherwise. Example: an
									// audiobook with a trashed linked ebook navigates to the
									// audiobook's own LocalId.
									var navigationId = audio.LinkedEbook
										.Where(ebook => !ebook.IsTrashed)
										.Map(ebook => ebook.LocalId)
										.ValueOr(audio.LocalId);
									var contentIntent = PlayerAskDownloadOnGsmIntent(Application.Context, navigationId);
									var notification = CreateDownloadNotification(
										NotificationId,
										GetDownloadingBookTitle(audio.Title),
										StringResources.OnWifConnectionLost.Some(),
										Option.None<int>(),
										false,
										contentIntent);
									StartForeground(notification);
								},
							() =>
								{
									// With an unknown id, the same message appears under the
									// generic error title and with no content intent.
									var notification = CreateDownloadNotification(
										NotificationId,
										StringResources.BookDownloadErrorTitle,
										StringResources.OnWifConnectionLost.Some(),
										Option.None<int>(),
										false);
									StartForeground(notification);
								});
					});
		}

		private void OnBreakDownloadRequested()
		{
			// Runs in the background, so the action handler does not wait for StopDownload.
			// Nothing here calls TurnOff; stopping is left to the queue-empty signal.
			Task.Run(async () =>
				{
					await _audioDownloadService.StopDownload(true);
				});
		}

		private void OnDownloadStarted()
		{
			this.LogTrace($"{nameof(OnDownloadStarted)} start");
			try
			{
				// Summary notification with no book title and no progress bar. The handler for an
				// unknown publication uses it as a fallback too.
				var largeIcon = BitmapFactory.DecodeResource(Resources, NotificationSupport.LargeIconImageResource);
				var pendingIntent = BreakDownloadIntent(ApplicationContext);

				var builder = _notificationHelper.CreateGeneralNotificationBuilder();
				builder.SetLargeIcon(largeIcon);
				builder.SetContentTitle(StringResources.DownloadingAudiobook);
				builder.SetAutoCancel(false);
				builder.SetPriority(NotificationCompat.PriorityMin);
				builder.SetGroup(NotificationGroup);
				builder.SetGroupSummary(true);
				builder.AddAction(0, StringResources.Cancel, pendingIntent);

				var notification = builder.Build();
				StartForeground(notification);
			}
			catch (Exception e)
			{
				this.LogError($"{nameof(OnDownloadStarted)} exception", e);
			}

			this.LogTrace($"{nameof(OnDownloadStarted)} end");
		}

		private void StartForeground(Notification notification)
		{
			this.LogTrace($"{nameof(StartForeground)} start");
			lock (Sync)
			{
				// Set before the platform call, so a concurrent TurnOff sees the service as
				// foreground. The catch below resets it when the call fails.
				_isForeground = true;
			}

			try
			{
				// Repeated calls with the same id replace the visible notification instead of
				// adding another.
				StartForeground(NotificationId, notification);
				_queueEmptyDisposable.MatchNone(() =>
				{
					// Throttle emits only after the stream has been quiet for 2 seconds. A burst
					// of queue-empty signals therefore turns into one OnQueueEmpty call.
					_queueEmptyDisposable = _audioDownloadService.DownloadQueueEmptyStream
						.Throttle(TimeSpan.FromSeconds(2))
						.ObserveOnUI()
						.Subscribe(_ =>
						{
							OnQueueEmpty();
						})
						.Some();
				});
			}
			catch (Exception e)
			{
				this.LogError($"{nameof(StartForeground)} exception", e);
				lock (Sync)
				{
					_isForeground = false;
				}
			}

			this.LogTrace($"{nameof(StartForeground)} end");
		}

		private void OnQueueEmpty()
		{
			this.LogTrace($"{nameof(OnQueueEmpty)}");
			// The queue can refill during the 2-second throttle window. Stopping happens only if
			// it is still empty now.
			if (_audioDownloadService.DownloadQueue.Any())
			{
				return;
			}

			TurnOff();
		}

		private void TurnOff()
		{
			this.LogDebug($"{nameof(TurnOff)}");
			lock (Sync)
			{
				// StopForeground(true) also removes the notification. When the service never
				// reached the foreground state, that call is skipped.
				if (_isForeground)
				{
					StopForeground(true);
				}

				_isForeground = false;
			}

			// After StopSelf, Android destroys the service, and OnDestroy disposes the
			// subscriptions.
			StopSelf();
		}

		private void OnAudiobookDownloadBegin(Guid localId)
		{
			this.LogTrace($"{nameof(OnAudiobookDownloadBegin)} start {nameof(localId)}={localId}");
			this.WithRealm(HandleAudiobookDownloadBegin, localId);
			this.LogTrace($"{nameof(OnAudiobookDownloadBegin)} end");
		}

		private void HandleAudiobookDownloadBegin(Realm realm, Guid localId)
		{
			_realmFactory.UseRepository<IPublicationRepository>(
				realm,
				repo =>
				{
					var publicationOption = repo.GetPublicationById(localId);
					// An unknown publication still gets a foreground notification, through the
					// generic OnDownloadStarted.
					publicationOption.Match(
						publication =>
						{
							var notification = CreateDownloadNotification(
								NotificationId,
								GetDownloadingBookTitle(publication.Title),
								Option.None<string>(),
								Option.None<int>());
							StartForeground(notification);
						},
						OnDownloadStarted);
				});
		}

		private string GetDownloadingBookTitle(string title)
		{
			// Inserts the book title into the localized DownloadingBookTitle format.
			return string.Format(StringResources.DownloadingBookTitle, title);
		}

		private Notification CreateDownloadNotification(
			int notificationId,
			string title,
			Option<string> subTitle,
			Option<int> progressOrNone,
			bool showProgress = true,
			PendingIntent contentIntent = null)
		{
			// Every download notification is rebuilt from scratch with the same look and a Cancel
			// action. Only title, text, progress and tap target differ.
			var largeIcon = BitmapFactory.DecodeResource(Resources, NotificationSupport.LargeIconImageResource);
			var notificationBuilder = _notificationHelper.CreateGeneralNotificationBuilder();
            notificationBuilder.SetLargeIcon(largeIcon);
			notificationBuilder.SetAutoCancel(false);
			notificationBuilder.SetPriority(NotificationCompat.PriorityMin);
			notificationBuilder.SetGroup(NotificationGroup);
			notificationBuilder.SetContentTitle(title);
			notificationBuilder.SetContentText(subTitle.ValueOr(string.Empty));

			// A null contentIntent leaves the notification with no tap action set here.
			contentIntent.SomeNotNull().MatchSome(intent => notificationBuilder.SetContentIntent(intent));

			var notificationIntent = BreakDownloadIntent(Application.Context);
			notificationBuilder.AddAction(0, StringResources.Cancel, notificationIntent);
			// Only the service's own notification id is marked as the group summary.
			if (notificationId == NotificationId)
			{
				notificationBuilder.SetGroupSummary(true);
			}

			// Some(p) draws a determinate bar out of 100, for example 42 gives 42 percent. None
			// draws an indeterminate bar. With showProgress false, no bar is drawn.
			if (showProgress)
			{
				progressOrNone.Match(
					p => notificationBuilder.SetProgress(100, p, false),
					() => notificationBuilder.SetProgress(0, 0, true));
			}

			return notificationBuilder.Build();
		}

		private void UpdateDownloadNotification(
			int notificationId,
			string title,
			Option<string> subTitle,
			Option<int> progressOrNone,
			bool showProgress = true,
			PendingIntent contentIntent = null)
		{
			var notification = CreateDownloadNotification(
				notificationId,
				title,
				subTitle,
				progressOrNone,
				showProgress,
				contentIntent);
			// Posts through the helper under the same id, which replaces the existing notification
			// in place. It does not touch _isForeground or the queue subscription.
			_notificationHelper.Notify(notificationId, notification);
		}

		private void OnAudioChapterDownloadBegin(Guid localId)
		{
			this.LogTrace($"{nameof(OnAudioChapterDownloadBegin)} start {nameof(localId)}={localId}");
			this.WithRealm(HandleAudioChapterDownloadBegin, localId);
			this.LogTrace($"{nameof(OnAudioChapterDownloadBegin)} end");
		}

		private void HandleAudioChapterDownloadBegin(Realm realm, Guid localId)
		{
			_realmFactory.UseRepository<IAudioChapterRepository>(
				realm,
				repo =>
				{
					var chapterOption = repo.GetById(localId);
					// Without any connection, the connection-lost notification for the chapter's
					// audiobook is shown, or the generic one for an unknown chapter. No progress
					// subscription is made.
					if (!_connectivity.IsConnected)
					{
						chapterOption.Match(
							chapter =>
								{
									OnConnectionLost(chapter.Audiobook.LocalId);
								},
							OnConnectionLost);
						return;
					}

					chapterOption.MatchSome(chapter =>
					{
						// Shows an indeterminate bar first. CreateProgressNotification also stamps
						// the throttle state, so the first progress change within 500 ms is
						// dropped.
						var notification = CreateProgressNotification(NotificationId, GetDownloadingBookTitle(chapter.Audiobook.Title), chapter.Title, Option.None<int>());
						StartForeground(notification);
						// On mobile data without Wi-Fi, and without permission for this audiobook,
						// the notification stays indeterminate and progress is not observed.
						if (!_connectivity.IsWifiConnection()
							&& _connectivity.IsGsmConnection()
							&& !_gsmPermissionService.CanDownloadOnGsm(chapter.Audiobook.LocalId))
						{
							return;
						}

						// Replaces any previous chapter's subscription. Each change redraws the
						// notification through UpdateProgress with the chapter's current
						// DownloadProgress.
						_progressSubscription.Disposable = chapter.ObserveForChange(_ => _.DownloadProgress, true).Subscribe(_ =>
						{
							UpdateProgress(
								NotificationId,
								GetDownloadingBookTitle(chapter.Audiobook.Title),
								chapter.Title,
								chapter.DownloadProgress);
						});
					});
				});
		}

		private void UpdateProgress(int notificationId, string title, string chapterTitle, int downloadProgress)
		{
			// -1 stands for no earlier redraw, so the first call, or a call for a different id,
			// always redraws.
			var id = _lastUpdatedId.ValueOr(-1);
			if (id != notificationId)
			{
				UpdateProgressNotification(notificationId, title, chapterTitle, downloadProgress);
			}
			else
			{
				_lastProgressUpdate.Match(
					lastUpdate =>
						{
							// A change inside the window is dropped, not deferred. Example: after
							// a redraw at 0 ms, a change at 300 ms is skipped, and the next one at
							// 600 ms is shown.
							if (DateTimeOffset.Now.Subtract(lastUpdate).TotalMilliseconds > LastProgressUpdateThreshold)
							{
								UpdateProgressNotification(notificationId, title, chapterTitle, downloadProgress);
							}
						},
					() =>
						{
							UpdateProgressNotification(notificationId, title, chapterTitle, downloadProgress);
						});
			}
		}

		private void UpdateProgressNotification(
			int notificationId,
			string title,
			string chapterTitle,
			int downloadProgress)
		{
			UpdateDownloadNotification(
				notificationId,
				title,
				chapterTitle.Some(),
				downloadProgress.Some());
			// Recording the time and id here restarts the 500 ms window that UpdateProgress
			// checks.
			_lastProgressUpdate = DateTimeOffset.Now.Some();
			_lastUpdatedId = notificationId.Some();
		}

		private Notification CreateProgressNotification(
			int notificationId,
			string title,
			string chapterTitle,
			Option<int> downloadProgress,
			bool showProgress = true)
		{
			var notification = CreateDownloadNotification(
				notificationId,
				title,
				chapterTitle.Some(),
				downloadProgress,
				showProgress);

			// Stamps the throttle state even though the notification is only built here. The
			// caller shows it through StartForeground.
			_lastProgressUpdate = DateTimeOffset.Now.Some();
			_lastUpdatedId = notificationId.Some();
			return notification;
		}
	}
}
