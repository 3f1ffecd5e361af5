/*
 * Coordinates sample downloads in two stages: requested samples wait in an in-memory queue, and a
 * single worker loop checks each head item against the local Realm database and hands new ebook
 * samples to the download manager, which does the transfer. Events from the download manager
 * become started, error, finished, progress and cancel notifications, and progress is written back
 * to the database in batches. The worker loop, cancel requests and stop requests take turns
 * through one AutoResetEvent, so their queue changes do not overlap. Subscriptions are created by
 * the first request and torn down by a stop, so the next request creates them again.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Samples;
using Ralmetra.Mobile.Db.Samples.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Errors;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Mobile.Sync.Download.Sample;

/// <inheritdoc cref="ISampleDownloadService" />
public class SampleDownloadService : ReactiveDownloadService<SampleDownloadError, SampleDownloadItem>,
                                     ISampleDownloadService
{
    /// <summary>
    /// Pause, in milliseconds, that StopDownload waits after clearing everything and before
    /// reopening the queue gate.
    /// </summary>
    private const int StopDelay = 1000;
    /// <summary>
    /// Window, in milliseconds, over which progress updates are collected before being written;
    /// only the last value per sample in each window reaches the database.
    /// </summary>
    private const int Buffer    = 500;

    private readonly IConnectivity          _connectivity;
    private readonly IRealmFactory          _realmFactory;
    private readonly ISampleDownloadManager _downloadManager;
    private readonly ISampleFileService     _fileService;

    /// <summary>
    /// Guards _isRunning so that only one HandleDownloadQueue loop runs at a time and
    /// HandleCancelRequest sees a consistent running state.
    /// </summary>
    private readonly object                   _sync                      = new object();
    /// <summary>
    /// Keeps a request and a stop from creating and clearing subscriptions at the same time.
    /// </summary>
    private readonly object                   _subscriptionsSync         = new object();
    /// <summary>
    /// First stage: samples requested but not yet handed to the download manager. The worker peeks
    /// at the head and dequeues it only once it is handled, so an item being retried stays in
    /// front.
    /// </summary>
    private readonly ConcurrentQueue<SampleQueueItem> _samplesToDownloadQueue =
      new ConcurrentQueue<SampleQueueItem>();
    private readonly ISubject<Unit> _itemAddedToQueueStream = new Subject<Unit>();
    private readonly ISubject<Guid> _cancelItemStream       = new Subject<Guid>();
    private readonly ISubject<(Guid, int)>
        _updateProgressStream       = new Subject<(Guid, int)>();

    /// <summary>
    /// Ids to skip when the worker loop reaches them at the head of the internal queue;
    /// HandleCancelRequest adds to it only while the loop runs, and the loop clears it when it
    /// ends.
    /// </summary>
    private readonly ISet<Guid>     _itemsToCancel = new HashSet<Guid>();
    /// <summary>
    /// Starts signalled, so it works as a gate: each WaitOne takes the signal and blocks other
    /// waiters until the matching Set in a finally block gives it back.
    /// </summary>
    private readonly AutoResetEvent _downloadQueueSync = new AutoResetEvent(true);

    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

    private volatile bool _isRunning;
    /// <summary>
    /// Set during StopDownload so that EnqueueDownload does not pass items to the download manager
    /// while it is being cleared.
    /// </summary>
    private volatile bool _stopDownloadRequested;

    public SampleDownloadService(IContainer container)
    {
        _downloadManager = container.Resolve<ISampleDownloadManager>();
        _realmFactory    = container.Resolve<IRealmFactory>();
        _fileService     = container.Resolve<ISampleFileService>();
        _connectivity    = container.Resolve<IConnectivity>();

        // Losing the network empties the download manager's queue; items still in the internal
        // queue then fail with NoNetworkError in the worker loop.
        _connectivity.ConnectivityChangedStream.Subscribe(ConnectivityChanged);

        // Stop requests from notifications run on a task and cancel only ids that are waiting in
        // one of the two queues.
        container.Resolve<ISampleNotificationService>()
                 .StopDownloadRequestStream
                 .RunInTaskObserveOnTask()
                 .Subscribe(async id => await RemoveFromDownload(id));
    }

    private void ConnectivityChanged(NetworkConnectionInfo networkConnectionInfo)
    {
        if (!networkConnectionInfo.IsConnected)
        {
            _downloadManager.ClearQueue();
        }
    }

    public void CancelDownload(ISample sample)
    {
        // Cancellation goes through the cancel stream, which has a subscriber only after
        // InitSubscriptions; a cancel sent before the first request or after a stop has no effect.
        _cancelItemStream.OnNext(sample.LocalId);
    }

    private void HandleCancelRequest(Guid localId)
    {
        try
        {
            this.LogDebug("HandleCancelRequest");
            // Takes the queue gate so the worker loop cannot move this item between queues while
            // it is being checked.
            _downloadQueueSync.WaitOne();
            var queuedDownloadItem = new SampleDownloadItem(localId);
            // An item already in the download manager's queue is removed there; otherwise the id
            // is recorded so that the worker loop drops the item when it reaches the head of the
            // internal queue.
            if (_downloadManager.GetQueue()
                                .Contains(queuedDownloadItem))
            {
                _downloadManager.RemoveFromQueue(queuedDownloadItem);
            }
            else
            {
                lock (_sync)
                {
                    // When no loop is running nothing is recorded, because only a running loop
                    // reads and clears _itemsToCancel.
                    if (_isRunning)
                    {
                        _itemsToCancel.Add(localId);
                    }
                }
            }
        }
        finally
        {
            _downloadQueueSync.Set();
        }
    }

    public async Task StopDownload()
    {
        try
        {
            this.LogDebug();
            // Set before waiting on the gate, so a loop iteration still in progress stops passing
            // items to the download manager.
            _stopDownloadRequested = true;
            _downloadQueueSync.WaitOne();
            // Disposing the subscriptions stops the worker trigger, cancel handling, download
            // events and progress writes; the next RequestDownload creates them again.
            ReleaseSubscriptions();
            _downloadManager.ClearQueue();
            _downloadManager.WaitForEmptyQueue();
            this.LogDebug("StopDownload: ClearInternal queue");
            // Drains the internal queue item by item; the dropped items get no cancel or error
            // notification.
            while (_samplesToDownloadQueue.Any())
            {
                _samplesToDownloadQueue.TryDequeue(out _);
            }

            OnDownloadFinished();
            await Task.Delay(TimeSpan.FromMilliseconds(StopDelay));
        }
        finally
        {
            // Resets the flag and reopens the gate even if a step above throws.
            _stopDownloadRequested = false;
            _downloadQueueSync.Set();
        }
    }

    private async Task RemoveFromDownload(Guid localId)
    {
        this.LogDebug($"RemoveFromDownload publicationId:{localId}");
        if (DownloadQueue.Contains(localId))
        {
            // The cancel blocks on the queue gate, so it runs on the thread pool rather than on
            // the notification task.
            await Task.Run(() => { HandleCancelRequest(localId); });
        }
    }

    private void ReleaseSubscriptions()
    {
        this.LogDebug();
        lock (_subscriptionsSync)
        {
            // CompositeDisposable.Clear disposes each subscription and empties the set, which lets
            // InitSubscriptions build them again.
            _subscriptions.Clear();
        }

        this.LogDebug("ReleaseSubscriptions Released");
    }

    protected override ISet<Guid> GetDownloadQueue()
    {
        // Union of both stages as a set, so an id present in both the internal queue and the
        // manager's queue appears only once.
        return new HashSet<Guid>(_samplesToDownloadQueue.Select(x => x.LocalId)
                                                        .Concat(_downloadManager.GetQueue()
                                                                                .Select(x => x.LocalId)));
    }

    private void HandleDownloadEvent(DownloadManagerEvent<SampleDownloadItem> downloadEvent)
    {
        // Maps download manager events to notifications; event types not listed here are ignored.
        switch (downloadEvent.EventType)
        {
            case DownloadManagerEventType.DownloadStarted:
                OnContentDownloadStarted(downloadEvent.LocalId);
                PublishDownloading(downloadEvent.Source);
                break;
            case DownloadManagerEventType.DownloadError:
                // ValueOrFailure throws if an error event carries no error value.
                PublishError(downloadEvent.LocalId, SampleDownloadError.GeneralError(downloadEvent.Error.ValueOrFailure()));
                break;
            case DownloadManagerEventType.DownloadFinished:
                // The sample is marked in the database before listeners are told it finished.
                MarkSampleAsDownloaded(downloadEvent.LocalId);
                PublishFinished(downloadEvent.LocalId);
                break;
            case DownloadManagerEventType.DownloadProgress:
                UpdateSampleDownloadProgress(downloadEvent.LocalId, downloadEvent.Progress);
                break;
            case DownloadManagerEventType.DownloadCancel:
                PublishCancel(downloadEvent.LocalId);
                break;
        }
    }

    protected virtual void OnContentDownloadStarted(Guid localId)
    {
        this.LogDebug($"OnContentDownloadStarted {nameof(localId)}:{localId}");
    }

    private void UpdateSampleDownloadProgress(Guid localId, int progress)
    {
        this.LogDebug($"UpdateSampleDownloadProgress {nameof(localId)}={localId} {nameof(progress)}={progress}");
        _updateProgressStream.OnNext((localId, progress));
    }

    private void MarkSampleAsDownloaded(Guid localId)
    {
        this.LogDebug($"MarkSampleAsDownloaded {nameof(localId)}={localId}");
        // Also pushes 100 into the progress stream, so the batched writer sets progress to 100
        // after the next window.
        _updateProgressStream.OnNext((localId, 100));
        _realmFactory.Write<ISample>(localId, s =>
        {
            s.MarkAsDownloaded();
            s.UpdateDownloadDate(DateTimeOffset.Now);
        });
    }

    private void HandleUpdateDownloadProgressRequest(IList<(Guid, int)> buffer)
    {
        // Keeps only the latest progress per sample in the window: for example,
        // [(A,10),(B,5),(A,40)] writes A=40 and B=5. An empty window writes nothing.
        buffer.GroupBy(x => x.Item1)
              .Select(g => g.Last())
              .ForEach(x =>
               {
                   this.LogDebug($"HandleUpdatePublicationProgressRequest updating LocalId={x.Item1} Progress={x.Item2}");

                   _realmFactory.Write<ISample>(x.Item1, p => { p.UpdateDownloadProgress(x.Item2); });
               });
    }

    private void HandleDownloadQueue()
    {
        // Only one loop runs at a time; a trigger that arrives while it runs returns at once, and
        // its item is still picked up because the loop continues until the internal queue is
        // empty.
        lock (_sync)
        {
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;
        }

        OnDownloadStarted();
        while (true)
        {
            try
            {
                // Each iteration takes the gate, and the finally gives it back on continue and
                // break too, so cancels and stops can run between items.
                _downloadQueueSync.WaitOne();
                this.LogDebug();
                if (_samplesToDownloadQueue.IsEmpty)
                {
                    lock (_sync)
                    {
                        _isRunning = false;
                    }

                    // Pending cancels do not outlive the loop; a later run starts with an empty
                    // set.
                    _itemsToCancel.Clear();

                    break;
                }
                if (!_samplesToDownloadQueue.TryPeek(out SampleQueueItem? queueItem))
                {
                    lock (_sync)
                    {
                        _isRunning = false;
                        break;
                    }
                }

                this.LogDebug($"HandleDownloadQueue localId:{queueItem}");
                // A cancelled head item is dequeued with a cancel notification, and its id is
                // forgotten.
                if (_itemsToCancel.Contains(queueItem.LocalId))
                {
                    if (_samplesToDownloadQueue.TryDequeue(out _))
                    {
                        PublishCancel(queueItem.LocalId);
                    }

                    _itemsToCancel.Remove(queueItem.LocalId);
                    continue;
                }
                // Without a network the head item fails with NoNetworkError instead of being sent,
                // and the loop goes on to the following items.
                if (!_connectivity.IsConnected)
                {
                    if (_samplesToDownloadQueue.TryDequeue(out _))
                    {
                        PublishError(queueItem.LocalId, SampleDownloadError.NoNetworkError);
                    }

                    continue;
                }

                OnDownloadStart(queueItem.LocalId);
                HandleDownload(queueItem);
            }
            finally
            {
                _downloadQueueSync.Set();
            }
        }
        // Finish is reported only when neither the internal queue nor the download manager's queue
        // holds any ids.
        if (DownloadQueue.IsEmpty())
        {
            this.LogDebug($"{nameof(HandleDownloadQueue)} {nameof(OnDownloadFinished)}");
            OnDownloadFinished();
        }
    }

    private void HandleDownload(SampleQueueItem queueItem)
    {
        this.LogDebug();
        // Items that are not ebooks are not handled; they are dequeued so the loop moves on to
        // the next item.
        if (queueItem.IsEbook)
        {
            // On success the item is dequeued, because the download manager now holds it. For a
            // general error with retries left, the item stays at the head and is tried again on
            // the next iteration; with no retries left it is dequeued and the error is published.
            // AlreadyDownloaded counts as a finished download; any other error drops the item
            // without a notification.
            HandleEbook(queueItem)
               .Match(
                    _ => { _samplesToDownloadQueue.TryDequeue(out var _); },
                    error =>
                    {
                        if (error.IsGeneralError)
                        {
                            this.LogWarning($"HandleDownloadQueue - error during handling ebook {queueItem}, error:{error}");
                            queueItem.OnError();
                            if (queueItem.CanRetry)
                            {
                                this.LogWarning($"HandleDownloadQueue - retry download ebook sample {queueItem}");
                            }
                            else
                            {
                                _samplesToDownloadQueue.TryDequeue(out _);
                                PublishError(queueItem.LocalId, error);
                            }
                        }
                        else
                        {
                            if (error.ErrorCode == SampleDownloadError.DownloadErrorCode.AlreadyDownloaded)
                            {
                                MarkSampleAsDownloaded(queueItem.LocalId);
                                _samplesToDownloadQueue.TryDequeue(out _);
                                PublishFinished(queueItem.LocalId);
                            }
                            else
                            {
                                _samplesToDownloadQueue.TryDequeue(out _);
                            }
                        }
                    }
                  );
        }
        else
        {
            _samplesToDownloadQueue.TryDequeue(out _);
        }
    }

    private Option<Unit, SampleDownloadError> HandleEbook(SampleQueueItem queueItem)
    {
        this.LogDebug();
        // Reads only the IsDownloaded flag; no value means the sample is not in the database.
        Option<bool> isDownloadedResult = _realmFactory.GetById<ISample, bool>(queueItem.LocalId, p => p.IsDownloaded);
        if (!isDownloadedResult.HasValue)
        {
            this.LogError($"There is no sample for id {queueItem}");
            return Option.None<Unit, SampleDownloadError>(SampleDownloadError.MissingSampleError);
        }

        if (isDownloadedResult.ValueOrFailure())
        {
            return Option.None<Unit, SampleDownloadError>(SampleDownloadError.AlreadyDownloadedError);
        }

        return EnqueueSampleToDownload(queueItem);
    }

    private Option<Unit, SampleDownloadError> EnqueueSampleToDownload(SampleQueueItem queueItem)
    {
        this.LogDebug();
        return CreateDownloadItem(queueItem.LocalId)
              .Match(
                   downloadItem =>
                   {
                       EnqueueDownload(downloadItem);
                       return Option.Some<Unit, SampleDownloadError>(Unit.Default);
                   },
                   e =>
                   {
                       this.LogWarning($"Unable to enqueue download item");
                       return Option.None<Unit, SampleDownloadError>(e);
                   });
    }

    private Option<SampleDownloadItem, SampleDownloadError> CreateDownloadItem(Guid localId)
    {
        this.LogDebug();
        // Any failure while loading the sample or resolving its save path, including
        // ValueOrFailure on a missing value, is reported as MissingSampleError.
        try
        {
            return Option.Some<SampleDownloadItem, SampleDownloadError>(
                                                                        _realmFactory.WithRealm(realm =>
                                                                                     {
                                                                                         ISample sample = _realmFactory.GetById<ISample>(realm,
                                                                                                                           localId
                                                                                                                          )
                                                                                                                      .ValueOrFailure();

                                                                                         string? savePath = _fileService.GetSampleAbsolutePath(sample)
                                                                                                                        .ValueOrFailure();
                                                                                         return new SampleDownloadItem(sample,
                                                                                                                       savePath,
                                                                                                                       sample.RemoteUrl
                                                                                                                      );
                                                                                     }
                                                                                    )
                                                                       );
        }
        catch (Exception)
        {
            return Option.None<SampleDownloadItem, SampleDownloadError>(SampleDownloadError.MissingSampleError);
        }
    }

    private void EnqueueDownload(SampleDownloadItem downloadItem)
    {
        this.LogDebug();
        // During a stop the item is not passed on, but the method still returns normally, so the
        // caller treats the item as handed over and dequeues it.
        if (_stopDownloadRequested)
        {
            this.LogDebug($"EnqueueDownload stopDownloadRequested:{_stopDownloadRequested}");
            return;
        }

        _downloadManager.Enqueue(downloadItem);
        // The download manager is started by the first item enqueued while it is not running.
        if (!_downloadManager.IsStarted)
        {
            this.LogDebug("Enqueue starting service");
            _downloadManager.Start();
        }
    }

    public void RequestDownload(ISample sample)
    {
        this.LogDebug();
        if (sample == null)
        {
            throw new ArgumentNullException(nameof(sample));
        }

        // Creates the subscriptions on the first request, or after a stop released them, before
        // the item is queued so the trigger below has a subscriber.
        InitSubscriptions();

        _samplesToDownloadQueue.Enqueue(new SampleQueueItem(sample));
        PublishAddedToQueue(sample.LocalId);
        // Each request triggers the worker on a task; triggers that arrive while it runs return
        // immediately.
        _itemAddedToQueueStream.OnNext(Unit.Default);
    }

    private void InitSubscriptions()
    {
        lock (_subscriptionsSync)
        {
            if (_subscriptions.Any())
            {
                return;
            }

            this.LogDebug();
            _cancelItemStream.ObserveOnTask()
                             .Subscribe(HandleCancelRequest)
                             .DisposeWith(_subscriptions);

            ((IReactiveDownloadManager<SampleDownloadItem>)_downloadManager).DownloadEventsStream
                                                                            .DistinctUntilChanged()
                                                                            .ObserveOnTask()
                                                                            .Subscribe(HandleDownloadEvent)
                                                                            .DisposeWith(_subscriptions);

            _itemAddedToQueueStream.ObserveOnTask()
                                   .Subscribe(_ => HandleDownloadQueue())
                                   .DisposeWith(_subscriptions);

            // Batching progress updates limits database writes during a download to one per sample
            // per window.
            _updateProgressStream.Buffer(TimeSpan.FromMilliseconds(Buffer))
                                 .ObserveOnTask()
                                 .Subscribe(HandleUpdateDownloadProgressRequest)
                                 .DisposeWith(_subscriptions);

            this.LogDebug("InitSubscriptions - Subscriptions Created");
        }
    }
}
