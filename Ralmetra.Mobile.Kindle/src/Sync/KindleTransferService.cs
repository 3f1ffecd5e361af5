/*
 * Runs Kindle transfer requests in an Android started service. Transfer packs a request into an
 * intent, OnStartCommand promotes the service to the foreground and rebuilds the request, and a
 * queue feeds one worker loop that passes each request to the transfer manager. Sync events from
 * the events hub become one shared progress notification or per-publication error notifications.
 * The queue, the foreground flag and the running flag are shared between the intent path and the
 * worker, guarded by a lock and an auto-reset event. The service stops itself only when no intent
 * is being handled, nothing is queued and no loop runs.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Sync.Errors;
using Ralmetra.Kindle.Sync.Events;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle.Notification;
using Ralmetra.Mobile.Localization;
using Optional;
using Optional.Unsafe;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Ralmetra.Mobile.Kindle.Sync;

/// <summary>
/// Not exported, so other apps cannot start it; the data-sync foreground type matches the
/// StartForeground call made before each request is queued.
/// </summary>
[Service(Name = "ralmetra.services.KindleTransferService", ForegroundServiceType = ForegroundService.TypeDataSync, Exported = false)]
public class KindleTransferService : Service
{
	/// <summary>
	/// Progress and error notifications use separate groups, so each group gets its own summary.
	/// </summary>
	const string KindleTransferNotificationGroup = "KindleTransferGroup";
	const string KindleTransferErrorNotificationGroup = "KindleTransferErrorGroup";

	/// <summary>
	/// Transfer writes these extras and OnStartCommand reads them back, so the keys must stay in
	/// step.
	/// </summary>
	const string ExtraRequestId = "RequestId";
	const string ExtraPublicationToDeleteRemoteIds = "PublicationToDeleteRemoteIds";
	const string ExtraPublicationToDownloadRemoteIds = "PublicationToDownloadRemoteIds";

	/// <summary>
	/// Starts signaled so the first StartForeground or StopForeground call proceeds at once; each
	/// waits on it and sets it again in finally, so the two never overlap.
	/// </summary>
	private readonly AutoResetEvent _foregroundStateSync = new(initialState: true);
	/// <summary>
	/// Each enqueue pushes one signal here, and the subscription turns it into a
	/// HandleTransferQueue call.
	/// </summary>
	private readonly ISubject<Unit> _itemAddedToQueueStream = new Subject<Unit>();
	private readonly CompositeDisposable _subscriptions = new();
	/// <summary>
	/// Lock for the check-and-set of _isForeground and _isRunning.
	/// </summary>
	private readonly object _stateSync = new();
	/// <summary>
	/// Requests wait here until the running queue loop takes them in FIFO order.
	/// </summary>
	private readonly ConcurrentQueue<KindleTransferRequest> _transferRequestQueue = new();

	private IKindleNotificationHelper _kindleNotificationHelper;
	private IKindleTransferManager _kindleTransferManager;
	private IKindleDeviceDetector _kindleDeviceDetector;

	/// <summary>
	/// True once the foreground promotion has been claimed and until StopForeground clears it or
	/// the promotion fails.
	/// </summary>
	private volatile bool _isForeground = false;
	/// <summary>
	/// True while OnStartCommand runs, so StopForeground on the worker cannot stop the service
	/// between promotion and enqueue.
	/// </summary>
	private volatile bool _isHandlingIntent = false;
	/// <summary>
	/// Set at the end of OnCreate; before then OnStartCommand ignores intents because dependencies
	/// and subscriptions do not exist yet.
	/// </summary>
	private volatile bool _isInitialized = false;
	/// <summary>
	/// True while one HandleTransferQueue loop drains the queue; any other call returns at once.
	/// </summary>
	private volatile bool _isRunning = false;

	public KindleTransferService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
	{
	}

	public KindleTransferService()
	{
	}

	/// <summary>
	/// The foreground notification and every progress update share this id, so each update replaces
	/// the previous one in place.
	/// </summary>
	private static int NotificationId => Resource.Id.KindleTransferServiceNotificationId;
	/// <summary>
	/// Id of the error group summary only; each error itself uses the publication's remote id.
	/// </summary>
	private static int ErrorNotificationId => Resource.Id.KindleTransferServiceErrorNotificationId;

	/// <summary>
	/// Serializes the request into an intent: the request id as its string, which OnStartCommand
	/// parses back, and both id lists as long arrays. OnStartCommand always rebuilds it with
	/// DownloadAndDelete.
	/// </summary>
	public static void Transfer(Context context, KindleTransferRequest transferRequest)
	{
		if (context is null)
		{
			throw new ArgumentNullException(nameof(context));
		}

		if (transferRequest is null)
		{
			throw new ArgumentNullException(nameof(transferRequest));
		}

		nameof(KindleTransferService).LogTrace("Transfer started");

		var intent = new Intent(context, typeof(KindleTransferService));
		intent.PutExtra(ExtraRequestId, transferRequest.RequestId.ToString());
		intent.PutExtra(ExtraPublicationToDeleteRemoteIds, transferRequest.PublicationToDeleteRemoteIds.ToArray());
		intent.PutExtra(ExtraPublicationToDownloadRemoteIds, transferRequest.PublicationToDownloadRemoteIds.ToArray());

		context.StartService(intent);

		nameof(KindleTransferService).LogTrace("Transfer finished");
	}

	/// <summary>
	/// Returning null refuses binding; the service is only started.
	/// </summary>
	public override IBinder OnBind(Intent intent)
	{
		return null;
	}

	public override void OnCreate()
	{
		this.LogDebug("OnCreate started");

		base.OnCreate();

		// Dependencies come from the container because Android, not the app, constructs the
		// service.
		_kindleNotificationHelper = IoCContainer.Instance.Resolve<IKindleNotificationHelper>();
		_kindleTransferManager = IoCContainer.Instance.Resolve<IKindleTransferManager>();
		_kindleDeviceDetector = IoCContainer.Instance.Resolve<IKindleDeviceDetector>();

		InitializeSubscriptions();

		// Set last, so OnStartCommand proceeds only once helpers and subscriptions exist.
		_isInitialized = true;

		this.LogDebug("OnCreate finished");
	}

	private void InitializeSubscriptions()
	{
		// Queue signals are handled off the UI thread; the async lambda is not awaited by Rx, so
		// overlapping signals can start HandleTransferQueue concurrently, and its _isRunning check
		// leaves one loop running.
		_itemAddedToQueueStream
			.ObserveOnTask()
			.Subscribe(async _ => await HandleTransferQueue())
			.DisposeWith(_subscriptions);

		// Each sync event handler runs on the UI thread and only updates notifications.
		EventsHub.EventsStream<KindleSyncEvents.ContentCopyError>()
			.ObserveOnUI()
			.Subscribe(HandleContentCopyError)
			.DisposeWith(_subscriptions);

		// Copy start and progress are shown only while a Kindle is attached; copy finish and copy
		// errors are shown regardless.
		EventsHub.EventsStream<KindleSyncEvents.ContentCopyProgress>()
			.ObserveOnUI()
			.Where(_ => _kindleDeviceDetector.IsDeviceAttached())
			.Subscribe(HandleContentCopyProgress)
			.DisposeWith(_subscriptions);

		EventsHub.EventsStream<KindleSyncEvents.ContentCopyStarted>()
			.ObserveOnUI()
			.Where(_ => _kindleDeviceDetector.IsDeviceAttached())
			.Subscribe(HandleContentCopyStarted)
			.DisposeWith(_subscriptions);

		EventsHub.EventsStream<KindleSyncEvents.ContentCopyFinished>()
			.ObserveOnUI()
			.Subscribe(HandleContentCopyFinished)
			.DisposeWith(_subscriptions);

		EventsHub.EventsStream<KindleSyncEvents.ContentDeleteProgress>()
			.ObserveOnUI()
			.Subscribe(HandleContentDeleteProgress)
			.DisposeWith(_subscriptions);

		EventsHub.EventsStream<KindleSyncEvents.ContentDeleteStarted>()
			.ObserveOnUI()
			.Subscribe(HandleContentDeleteStarted)
			.DisposeWith(_subscriptions);

		EventsHub.EventsStream<KindleSyncEvents.ContentDeleteFinished>()
			.ObserveOnUI()
			.Subscribe(HandleContentDeleteFinished)
			.DisposeWith(_subscriptions);

		EventsHub.EventsStream<KindleSyncEvents.ContentDownloadStarted>()
			.ObserveOnUI()
			.Subscribe(HandleContentDownloadStarted)
			.DisposeWith(_subscriptions);

		EventsHub.EventsStream<KindleSyncEvents.ContentDownloadProgress>()
			.ObserveOnUI()
			.Subscribe(HandleContentDownloadProgress)
			.DisposeWith(_subscriptions);

		EventsHub.EventsStream<KindleSyncEvents.ContentDownloadFinished>()
			.ObserveOnUI()
			.Subscribe(HandleContentDownloadFinished)
			.DisposeWith(_subscriptions);

		EventsHub.EventsStream<KindleSyncEvents.ContentDownloadError>()
			.ObserveOnUI()
			.Subscribe(HandleContentDownloadError)
			.DisposeWith(_subscriptions);

		EventsHub.EventsStream<KindleSyncEvents.LicenseUpdateError>()
			.ObserveOnUI()
			.Subscribe(HandleLicenseUpdateError)
			.DisposeWith(_subscriptions);
	}

	private void HandleContentCopyError(KindleSyncEvents.ContentCopyError @event)
	{
		// The remote id, cast to int, is the notification id, so a later error for the same
		// publication replaces the earlier one.
		var notificationId = (int)@event.RemoteId;
		var notificationTitle = string.Format(StringResources.KindleNotificationTitlePublicationDownloadErrorFmt, @event.PublicationTitle);
		ShowErrorNotification(notificationId, notificationTitle);
	}

	private void HandleContentCopyProgress(KindleSyncEvents.ContentCopyProgress @event)
	{
		// Progress gives a determinate bar; the start and finish handlers show an indeterminate
		// one under the same title.
		UpdateProgressNotification(StringResources.KindleNotificationTitleCopyingContent, @event.Progress.Some());
	}

	private void HandleContentCopyStarted(KindleSyncEvents.ContentCopyStarted @event)
	{
		UpdateProgressNotification(StringResources.KindleNotificationTitleCopyingContent);
	}

	private void HandleContentCopyFinished(KindleSyncEvents.ContentCopyFinished @event)
	{
		UpdateProgressNotification(StringResources.KindleNotificationTitleCopyingContent);
	}

	private void HandleContentDeleteProgress(KindleSyncEvents.ContentDeleteProgress @event)
	{
		UpdateProgressNotification(StringResources.KindleNotificationTitleDeletingContent, @event.Progress.Some());
	}

	private void HandleContentDeleteStarted(KindleSyncEvents.ContentDeleteStarted @event)
	{
		UpdateProgressNotification(StringResources.KindleNotificationTitleDeletingContent);
	}

	private void HandleContentDeleteFinished(KindleSyncEvents.ContentDeleteFinished @event)
	{
		UpdateProgressNotification(StringResources.KindleNotificationTitleDeletingContent);
	}

	private void HandleContentDownloadStarted(KindleSyncEvents.ContentDownloadStarted @event)
	{
		// Download start shows the publication's title with an indeterminate bar until progress
		// events fill it.
		UpdateContentDownloadProgressNotification(@event.DownloadItem.PublicationTitle, Option.None<int>());
	}

	private void HandleContentDownloadProgress(KindleSyncEvents.ContentDownloadProgress @event)
	{
		UpdateContentDownloadProgressNotification(@event.DownloadItem.PublicationTitle, @event.Progress.Some());
	}

	private void HandleContentDownloadFinished(KindleSyncEvents.ContentDownloadFinished @event)
	{
		// Finishing one publication switches back to the general downloading title until the next
		// start event.
		UpdateProgressNotification(StringResources.KindleNotificationTitleDownloadingPublications);
	}

	private void HandleContentDownloadError(KindleSyncEvents.ContentDownloadError @event)
	{
		var notificationId = (int)@event.RemoteId;
		// Content-preparing failures get their own message; every other download error uses the
		// generic download-error text.
		var notificationTitle = @event.PublicationDownloadError.IsContentPreparingError
			? string.Format(StringResources.KindleNotificationTitlePublicationContentPreparingErrorFmt, @event.PublicationTitle)
			: string.Format(StringResources.KindleNotificationTitlePublicationDownloadErrorFmt, @event.PublicationTitle);

		ShowErrorNotification(notificationId, notificationTitle);
	}

	private void HandleLicenseUpdateError(KindleSyncEvents.LicenseUpdateError @event)
	{
		var notificationId = (int)@event.RemoteId;
		var notificationTitle = string.Format(StringResources.KindleNotificationTitleUpdateLicenseErrorFmt, @event.PublicationTitle);
		ShowErrorNotification(notificationId, notificationTitle);
	}

	private void UpdateContentDownloadProgressNotification(string publicationTitle, Option<int> progressOrNone)
	{
		// Posted under NotificationId, replacing whatever progress or foreground notification is
		// showing.
		var title = string.Format(StringResources.KindleNotificationTitleDownloadingPublicationFmt, publicationTitle);
		var notification = CreateProgressNotification(title, progressOrNone);
		_kindleNotificationHelper.Notify(NotificationId, notification);
	}

	private void UpdateProgressNotification(string title)
	{
		UpdateProgressNotification(title, Option.None<int>());
	}

	private void UpdateProgressNotification(string title, Option<int> progressOrNone)
	{
		var notification = CreateProgressNotification(title, progressOrNone);
		_kindleNotificationHelper.Notify(NotificationId, notification);
	}

	private global::Android.App.Notification CreateProgressNotification(string title)
	{
		return CreateProgressNotification(title, Option.None<int>());
	}

	private global::Android.App.Notification CreateProgressNotification(string title, Option<int> progressOrNone)
	{
		// Minimum priority, not auto-cancelled, and the summary of the progress group.
		var notificationBuilder = _kindleNotificationHelper.CreateGeneralNotificationBuilder()
			.SetContentTitle(title)
			.SetGroup(KindleTransferNotificationGroup)
			.SetAutoCancel(false)
			.SetPriority((int)NotificationPriority.Min)
			.SetGroupSummary(true);

		// The large icon is optional; without one the notification is built without it.
		_kindleNotificationHelper.GetKindleLargeIcon()
			.MatchSome(largeIcon =>
			{
				notificationBuilder.SetLargeIcon(largeIcon);
			});

		// Some(40) gives a 0–100 bar filled 40%; None gives an indeterminate bar. The Match result
		// is discarded because the builder is changed in place.
		progressOrNone
			.Match(
				some: progress =>
				{
					return notificationBuilder.SetProgress(100, progress, false);
				},
				none: () =>
				{
					return notificationBuilder.SetProgress(0, 0, true);
				});

		return notificationBuilder.Build();
	}

	private global::Android.App.Notification CreateErrorNotificationGroup()
	{
		// Group summary for errors, auto-cancelled when tapped.
		return _kindleNotificationHelper.CreateGeneralNotificationBuilder()
			.SetAutoCancel(true)
			.SetPriority((int)NotificationPriority.Low)
			.SetGroup(KindleTransferErrorNotificationGroup)
			.SetGroupSummary(true)
			.Build();
	}

	private global::Android.App.Notification CreateErrorNotification(string title)
	{
		return _kindleNotificationHelper.CreateGeneralNotificationBuilder()
			.SetContentTitle(title)
			.SetAutoCancel(true)
			.SetPriority((int)NotificationPriority.Min)
			.SetGroup(KindleTransferErrorNotificationGroup)
			.Build();
	}

	private void ShowErrorNotification(int notificationId, string title)
	{
		// The summary goes first under its fixed id, then the error under the caller's id, both in
		// the error group.
		var errorGroupNotification = CreateErrorNotificationGroup();
		_kindleNotificationHelper.Notify(ErrorNotificationId, errorGroupNotification);

		var errorNotification = CreateErrorNotification(title);
		_kindleNotificationHelper.Notify(notificationId, errorNotification);
	}

	public override void OnDestroy()
	{
		this.LogDebug("OnDestroy started");

		// Stops further events and queue signals from reaching this instance.
		_subscriptions.Dispose();

		base.OnDestroy();

		this.LogDebug("OnDestroy finished");
	}

	[return: GeneratedEnum]
	public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
	{
		this.LogTrace("OnStartCommand started");

		// Intents arriving before OnCreate finished are dropped; NotSticky means Android will not
		// restart a killed service to redeliver them.
		if (!_isInitialized)
		{
			return StartCommandResult.NotSticky;
		}

		try
		{
			// Covers promotion and parsing, so StopForeground running on the worker leaves the
			// service alive mid-intent.
			_isHandlingIntent = true;

			// If promotion fails, the intent is dropped without queuing anything.
			if (StartForeground())
			{
				// ValueOrFailure throws when an extra is missing and Guid.Parse throws on a
				// malformed id; either exception leaves OnStartCommand after the finally clears
				// the flag.
				var requestId = intent
					.GetStringExtra(ExtraRequestId)
					.SomeNotNull()
					.Map(Guid.Parse)
					.ValueOrFailure();

				var publicationToDownloadRemoteIds = intent
					.GetLongArrayExtra(ExtraPublicationToDownloadRemoteIds)
					.SomeNotNull()
					.Map(x => x.AsEnumerable<long>())
					.ValueOrFailure();

				var publicationToDeleteRemoteIds = intent
					.GetLongArrayExtra(ExtraPublicationToDeleteRemoteIds)
					.SomeNotNull()
					.Map(x => x.AsEnumerable<long>())
					.ValueOrFailure();

				var transferRequest = KindleTransferRequest.DownloadAndDelete(requestId, publicationToDownloadRemoteIds, publicationToDeleteRemoteIds);
				EnqueueTransferRequest(transferRequest);
			}
		}
		finally
		{
			_isHandlingIntent = false;
		}

		return StartCommandResult.NotSticky;
	}

	private void EnqueueTransferRequest(KindleTransferRequest transferRequest)
	{
		// Enqueue before signalling, so the loop the signal starts is sure to find the item.
		_transferRequestQueue.Enqueue(transferRequest);
		_itemAddedToQueueStream.OnNext(Unit.Default);
	}

	private async Task HandleTransferQueue()
	{
		// Check and set under the lock so only one caller becomes the draining loop.
		lock (_stateSync)
		{
			if (_isRunning)
			{
				return;
			}

			_isRunning = true;
		}

		while (_transferRequestQueue.Any())
		{
			// Any and TryDequeue are separate steps; if TryDequeue finds nothing, the loop clears
			// _isRunning and exits.
			if (!_transferRequestQueue.TryDequeue(out var transferRequest))
			{
				lock (_stateSync)
				{
					_isRunning = false;
				}
				break;
			}

			this.LogDebug($"{nameof(HandleTransferQueue)} {nameof(transferRequest)}={transferRequest}");
			// Requests run one after another; HandleTransferRequest logs a failure, and the loop
			// goes on.
			await HandleTransferRequest(transferRequest);
		}

		// The drained run ends, so a later request's signal starts a new one; a request queued while
		// the last one ran (its signal found this run going) is taken now.
		lock (_stateSync)
		{
			_isRunning = false;
		}

		// If another run has claimed _isRunning since the clear, this recursive call returns at
		// once and that run drains the queue.
		if (_transferRequestQueue.Any())
		{
			await HandleTransferQueue();
			return;
		}

		// StopForeground still checks for pending intents and queued work before stopping.
		StopForeground();
	}

	private async Task HandleTransferRequest(KindleTransferRequest transferRequest)
	{
		try
		{
			// Exceptions are logged as warnings and swallowed, so one failed request does not end
			// the queue loop.
			await _kindleTransferManager.Transfer(transferRequest);
		}
		catch (Exception ex)
		{
			this.LogWarning("HandleTransferRequest exception", ex);
		}
	}

	/// <summary>
	/// Returns true when the service is already or newly in the foreground. The first caller claims
	/// _isForeground before posting the notification and clears it if promotion throws, so the next
	/// intent retries.
	/// </summary>
	private bool StartForeground()
	{
		this.LogDebug("StartForeground started");

		try
		{
			// Waits for any StopForeground in progress, so promotion and demotion never
			// interleave.
			_foregroundStateSync.WaitOne();

			lock (_stateSync)
			{
				if (_isForeground)
				{
					return true;
				}

				_isForeground = true;
			}

			try
			{
				// The initial foreground notification has the deleting title and an indeterminate
				// bar; sync events replace it under the same id.
				var notification = CreateProgressNotification(StringResources.KindleNotificationTitleDeletingContent);
				StartForeground(NotificationId, notification);
				return true;
			}
			catch (Exception ex)
			{
				this.LogError("StartForeground exception", ex);

				lock (_stateSync)
				{
					_isForeground = false;
				}

				return false;
			}
		}
		finally
		{
			_foregroundStateSync.Set();
			this.LogDebug("StartForeground finished");
		}
	}

	private void StopForeground()
	{
		try
		{
			// Same event as StartForeground, so a new intent cannot promote the service while this
			// decides whether to stop.
			_foregroundStateSync.WaitOne();

			// An intent being handled may have just queued work, or one handled since the queue
			// was found empty has queued it (its run may have taken it already), so the service
			// stays alive. That intent's queue run will call StopForeground again when it drains.
			if (_isHandlingIntent || _transferRequestQueue.Any() || _isRunning)
			{
				return;
			}

			lock (_stateSync)
			{
				if (_isForeground)
				{
					// true also removes the foreground notification.
					StopForeground(true);
				}

				_isForeground = false;
			}

			// Ends the started service; a later Transfer call starts it again through OnCreate.
			StopSelf();
		}
		finally
		{
			// Set in finally, so an early return or an exception cannot leave StartForeground
			// waiting forever.
			_foregroundStateSync.Set();
		}
	}
}
