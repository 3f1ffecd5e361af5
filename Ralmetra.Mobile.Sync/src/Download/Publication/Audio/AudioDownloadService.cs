/*
 * Turns audiobook download requests into prioritized chapter items for a download manager, and
 * keeps its own tracking map of those items next to the manager's queue. Requests arrive on a
 * subject and are handled one at a time under a lock. Only chapters not yet downloaded are used,
 * and the license is checked before they are enqueued; items of other audiobooks are removed.
 * Manager events mark chapters downloaded, publish finish, error and cancel events, and feed a
 * buffered progress stream that is written to the database in batches. Network changes clear the
 * manager queue and, when allowed, refill it from the tracking map, which survives the clear.
 */
using Ralmetra.Core.Comm;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.Audio;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Common.Extensions;
using Optional.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Errors;
using Optional;
using Optional.Collections;
using Optional.Unsafe;
using Realms;
using System.Collections.Concurrent;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.AudioPlayer;
using Ralmetra.Core.Epub;

namespace Ralmetra.Mobile.Sync.Download.Publication.Audio;

/// <summary>
/// The manager queue and _downloadList both describe pending chapters, but they can differ. Network
/// loss empties only the manager queue, so _downloadList is what RestoreDownloadItems re-enqueues
/// from and what IsDownloading reports.
/// </summary>
public class AudioDownloadService : ReactiveDownloadService<AudioDownloadError, AudioFileDownloadItem>, IAudioDownloadService
{
    /// <summary>
    /// Length of the window in which progress updates are collected before one database write;
    /// windows with no updates are dropped.
    /// </summary>
    private const int BufferTimesMs = 500;

    private readonly IRealmFactory _realmFactory;
    private readonly IConnectivity _connectivity;
    private readonly IAudioFilesDownloadManager _downloadManager;
    private readonly IGsmPermissionService _gsmPermissionService;
    private readonly IPublicationNotificationController _notificationController;

    /// <summary>
    /// Assigning a new disposable disposes the previous subscription, so setting it to
    /// Disposable.Empty stops listening to connectivity.
    /// </summary>
    private readonly SerialDisposable _networkSubscription = new();

    /// <summary>
    /// Keyed by chapter LocalId. The ordinal comes from _ordinal at insertion and breaks ties among
    /// equal priorities when items are restored, so earlier-added items go first. Re-adding an item
    /// removes it first and gives it a fresh, larger ordinal.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, (AudioFileDownloadItem downloadObject, long ordinal)>
        _downloadList = new();

    /// <summary>
    /// Replays the latest queue state, one value, to each new subscriber.
    /// </summary>
    private readonly ISubject<DownloadingQueueState> _downloadingQueueStateStream =
        new ReplaySubject<DownloadingQueueState>(1);

    /// <summary>
    /// Public download methods only push to this subject; the work happens in its subscriber under
    /// _downloadRequestSync.
    /// </summary>
    private readonly ISubject<AudioDownloadRequest> _downloadRequestStream = new Subject<AudioDownloadRequest>();
    private readonly SerialDisposable _downloadRequestSubscription = new();
    /// <summary>
    /// Guards request handling, stopping, restoring and network reactions so that the manager queue
    /// and _downloadList change together. Monitor locks are reentrant, so taking it again from
    /// inside request handling does not block.
    /// </summary>
    private readonly object _downloadRequestSync = new();
    /// <summary>
    /// Serializes OnNext calls on the queue-state subject, which two different subscriptions can
    /// drive.
    /// </summary>
    private readonly object _queueStateSync = new();
    private readonly ISubject<(Guid AudiobookId, Guid AudioChapterId, int Progress)> _updateProgressStream = new Subject<(Guid AudiobookId, Guid AudioChapterId, int Progress)>();
    private readonly SerialDisposable _updateProgressSubscription = new();

    /// <summary>
    /// Baseline for comparing connectivity changes; set when listening starts and replaced after
    /// each change seen while items are tracked.
    /// </summary>
    private Option<NetworkConnectionInfo> _networkState = Option.None<NetworkConnectionInfo>();
    private long _ordinal;
    /// <summary>
    /// The request most recently handled. An equal request arriving again is ignored until this is
    /// reset by a stop, a license error, a matching chapter stop or a finished run.
    /// </summary>
    private Option<AudioDownloadRequest> _lastHandledRequest = Option.None<AudioDownloadRequest>();
    /// <summary>
    /// Unassigned, this starts as None. Holds the item from the latest DownloadFinished event so
    /// that HandleDownloadFinished and SetAudiobookDownloaded can match it by id.
    /// </summary>
    private Option<AudioFileDownloadItem> _lastFinishedDownloadSource;
    /// <summary>
    /// Set when an item is added to the queue or a stop is forced. OnDownloadFinished publishes
    /// only while it is set and then clears it, so one run yields at most one finished
    /// notification.
    /// </summary>
    private volatile bool _needPublishDownloadFinished;

    /// <summary>
    /// Every dependency is resolved from the container and every subscription is wired here, so
    /// manager events and stop requests are handled from construction on.
    /// </summary>
    public AudioDownloadService(IContainer container)
    {
        _realmFactory = container.Resolve<IRealmFactory>();
        _connectivity = container.Resolve<IConnectivity>();
        _downloadManager = container.Resolve<IAudioFilesDownloadManager>();
        _gsmPermissionService = container.Resolve<IGsmPermissionService>();
        _notificationController = container.Resolve<IPublicationNotificationController>();

        // DistinctUntilChanged drops a manager event equal to the one just before it, so a
        // repeated identical event is handled once.
        _downloadManager.DownloadEventsStream
            .DistinctUntilChanged()
            .ObserveOnTask()
            .Subscribe(async downloadEvent => await HandleDownloadEvent(downloadEvent));

        // Stop requests raised by the publication notification service go to the per-publication
        // stop.
        container.Resolve<Db.Publications.IPublicationNotificationService>().StopDownloadRequestStream
            .RunInTaskObserveOnTask()
            .Subscribe(async id => await StopAudiobookDownload(id));

        _downloadRequestSubscription.Disposable = _downloadRequestStream
            .RunInTaskObserveOnTask()
            .Subscribe(HandleDownloadRequest);

        // An empty-queue signal publishes IsEmpty; an AddedToQueue event below arms the finished
        // notification and publishes IsDownloading.
        DownloadQueueEmptyStream.ObserveOnTask()
            .Subscribe(_ => PublishQueueState(DownloadingQueueState.IsEmpty));

        DownloadEventStream.Where(x => x.State == DownloadState.AddedToQueue).ObserveOnTask().Subscribe(_ =>
        {
            _needPublishDownloadFinished = true;
            PublishQueueState(DownloadingQueueState.IsDownloading);
        });

        // Progress updates are batched per window, and each non-empty batch becomes one
        // transaction in HandleUpdateProgressRequest.
        _updateProgressSubscription.Disposable = _updateProgressStream
            .Buffer(TimeSpan.FromMilliseconds(BufferTimesMs))
            .Where(buf => buf.Any())
            .ObserveOnTask()
            .Subscribe(HandleUpdateProgressRequest);
    }

    /// <summary>
    /// Returns chapterIndex when it is a valid index for chaptersCount chapters, otherwise 0.
    /// Example: with 10 chapters, index 12 gives 0 because 12 &gt; 9, and index 4 gives 4. With 0
    /// chapters every non-negative index gives 0.
    /// </summary>
    private static int LastAccessedChapter(int chaptersCount, int chapterIndex)
    {
        if (chapterIndex <= chaptersCount - 1)
            return chapterIndex;

        return 0;
    }

    private void PublishQueueState(DownloadingQueueState state)
    {
        lock (_queueStateSync)
            _downloadingQueueStateStream.OnNext(state);
    }

    /// <summary>
    /// The audiobook of the item at the head of the manager queue; None when the queue is empty.
    /// </summary>
    public Option<Guid> DownloadingAudioId => _downloadManager
        .GetQueue()
        .FirstOrNone()
        .Map(x => x.AudiobookLocalId);

    /// <summary>
    /// FileIndex of the head item of the manager queue; None when it is empty.
    /// </summary>
    public Option<int> CurrentDownloadingChapterNumber => _downloadManager
        .GetQueue()
        .FirstOrNone()
        .Map(x => x.FileIndex);

    public bool IsDownloadingPublication(Guid localId)
    {
        return DownloadingAudioId
            .Map(downloadingId => downloadingId == localId)
            .ValueOr(() => false);
    }

    /// <summary>
    /// The first lookup decodes the chapter index from the publication's last access position,
    /// defaulting to 0 when there is none. The second counts the audiobook's chapters.
    /// </summary>
    public void DownloadAudiobookFromLastPosition(Guid localId)
    {
        var chaptersCount = _realmFactory.GetById<IPublication, int>(localId,
            p => p.LastAccessPosition.Map(pos => EpubPosition.decodePosition(pos).chapterIndex).ValueOr(0));

        var lastAccessedChapterNumber =
            _realmFactory.UseRepository<IPublicationRepository, Option<int>>(repo =>
                repo.GetAudiobookById(localId).Map(audio => audio.Chapters.ToList().Count));

        // LastAccessedChapter receives the chapter count first and the decoded index second, so an
        // index past the last chapter falls back to 0. When no value results, the download starts
        // from chapter 0. Example: 8 chapters and a saved index 5 request chapters from 5 on.
        var index = new Func<int, int, int>(LastAccessedChapter).Some().Apply(lastAccessedChapterNumber).Apply(chaptersCount).ValueOr(0);

        PublishDownloadRequest(AudioDownloadRequest.DownloadFromIndex(localId, index));
    }

    public void DownloadAudiobook(Guid localId, int chapterIndex)
    {
        PublishDownloadRequest(AudioDownloadRequest.DownloadFromIndex(localId, chapterIndex));
    }

    /// <summary>
    /// Resolves the remote id to a local audiobook id; when no audiobook matches, no request is
    /// published.
    /// </summary>
    public void DownloadAudiobook(long audioRemoteId, int chapterIndex)
    {
        _realmFactory.UseRepository<IPublicationRepository, Option<Guid>>(repo =>
                repo.GetAudiobookByRemoteId(audioRemoteId)
                    .Map(audiobook => audiobook.LocalId))
            .MatchSome(id =>
            {
                PublishDownloadRequest(AudioDownloadRequest.DownloadFromIndex(id, chapterIndex));
            });
    }

    public void DownloadAllChapters(Guid audiobookLocalId, int chapterIndex)
    {
        PublishDownloadRequest(AudioDownloadRequest.DownloadAll(audiobookLocalId, chapterIndex));
    }

    public void DownloadSingleChapter(Guid audiobookLocalId, int chapterIndex)
    {
        PublishDownloadRequest(AudioDownloadRequest.DownloadSingle(audiobookLocalId, chapterIndex));
    }

    private void PublishDownloadRequest(AudioDownloadRequest request)
    {
        _downloadRequestStream.OnNext(request);
    }

    private async Task StopAudiobookDownload(Guid localId)
    {
        await StopDownload(localId);
    }

    /// <summary>
    /// The clearing runs on a task under the request lock. Afterwards a cancel is published for
    /// each chapter that was queued, the finished notification is requested, and the method waits
    /// 100 ms before completing.
    /// </summary>
    public async Task StopDownload(bool force = false)
    {
        var ids = await Task.Run(() =>
        {
            List<Guid> ids;
            lock (_downloadRequestSync)
            {
                // Connectivity is no longer watched, so a network change cannot refill the queue
                // after the stop.
                _networkSubscription.Disposable = Disposable.Empty;

                // A forced stop arms the finished notification even when no item was added since
                // the last one.
                if (force)
                    _needPublishDownloadFinished = true;

                // The ids are captured before ClearQueue, which would otherwise leave nothing to
                // report as cancelled.
                ids = _downloadManager.GetQueue().Select(x => x.LocalId).ToList();
                
                this.LogDebug("StopDownload");
                // Tracking and the manager queue are both emptied before WaitForEmptyQueue is
                // called. Resetting the last request afterwards lets the same request be handled
                // again.
                _downloadList.Clear();
                _downloadManager.ClearQueue();
                _downloadManager.WaitForEmptyQueue();
                _lastHandledRequest = Option.None<AudioDownloadRequest>();
            }

            return ids;
        });

        foreach (var id in ids) PublishCancel(id);

        // _downloadList is empty by now, so OnDownloadFinished publishes the finished notification
        // if it is armed.
        OnDownloadFinished();

        await Task.Delay(TimeSpan.FromMilliseconds(100));
    }

    /// <summary>
    /// Maps the publication to its audiobook id. If that audiobook heads the manager queue, the
    /// whole download is force-stopped. CheckLastHandledRequest force-stops again when tracked
    /// items of that audiobook remain. A publication with no match does nothing.
    /// </summary>
    public async Task StopDownload(Guid publicationId)
    {
        await Task.Run(async () =>
            await _realmFactory.GetById<IPublication, Guid>(publicationId, p => p.AudiobookId)
                .MatchSomeAsync(async id =>
                {
                    if (DownloadingAudioId.Where(downloadingId => downloadingId == id).HasValue)
                        await StopDownload(true);

                    await CheckLastHandledRequest(id);
                }));
    }

    /// <summary>
    /// Covers items tracked for the audiobook that are not in the manager queue, for example after
    /// a network loss emptied it.
    /// </summary>
    private async Task CheckLastHandledRequest(Guid id)
    {
        if (_downloadList.Values.Any(x => x.downloadObject.AudiobookLocalId == id))
            await StopDownload(true);
    }
    
    /// <summary>
    /// Stops, without forcing, a download whose audiobook differs from the publication's audiobook.
    /// If the finished flag is not armed, no finished notification follows.
    /// </summary>
    public async Task StopDownloadOtherThan(Guid localId)
    {
        await Task.Run(async () =>
            await _realmFactory.GetById<IPublication, Guid>(localId, p => p.AudiobookId)
                .MatchSomeAsync(async audiobookId =>
                    await DownloadingAudioId
                        .Where(downloadingId => downloadingId != audiobookId).MatchSomeAsync(
                            async _ => await StopDownload())));
    }

    /// <summary>
    /// Only chapters present in the manager queue are handled; a chapter tracked in _downloadList
    /// but no longer queued is left as is.
    /// </summary>
    public async Task StopDownloadChapter(Guid audioChapterLocalId)
    {
        await Task.Run(() =>
        {
            lock (_downloadRequestSync)
            {
                var audioChapter =
                    _downloadManager.GetQueue().FirstOrNone(x => x.LocalId == audioChapterLocalId);

                audioChapter.MatchSome(audioChapter =>
                {
                    // If this chapter is the one the last request pointed at, that request is
                    // forgotten, so asking for the same chapter again is not ignored as a
                    // duplicate.
                    if (_lastHandledRequest.Where(x =>
                            x.LocalId == audioChapter.AudiobookLocalId && x.ChapterIndex == audioChapter.FileIndex)
                        .HasValue)
                    {
                        _lastHandledRequest = Option.None<AudioDownloadRequest>();
                    }

                    if(_downloadList.TryRemove(audioChapterLocalId, out var item))
                        this.LogDebug($"Downloading of chapter fileIndex = {item.downloadObject.FileIndex} has stopped");

                    _downloadManager.RemoveFromQueue(audioChapter);
                });
            }
        });
    }

    public IObservable<DownloadingQueueState> DownloadQueueStateStream =>
        _downloadingQueueStateStream.AsObservable();

    public bool IsDownloadListEmpty()
    {
        return _downloadList.IsEmpty;
    }

    /// <summary>
    /// Reports tracked items, so it stays true while a network loss has emptied the manager queue.
    /// </summary>
    public override bool IsDownloading => _downloadList.Any();
    
    /// <summary>
    /// Requests equal to the last handled one return at once. The audiobook is read in one realm
    /// scope, and chapters still missing after UpdateActualDownloadOfAllChapters become download
    /// items. These are enqueued, or reported as errors when the license is not valid.
    /// </summary>
    private void HandleDownloadRequest(AudioDownloadRequest audioDownloadRequest)
    {
        lock (_downloadRequestSync)
        {
            this.LogDebug($"HandleDownloadRequest audiobookLocalId: {audioDownloadRequest.LocalId}");

            if (_lastHandledRequest.Contains(audioDownloadRequest))
            {
                return;
            }

            _lastHandledRequest = audioDownloadRequest.Some();
            
            _realmFactory.WithRealm(r =>
            {
                var repo = _realmFactory.GetRealmRepository<IPublicationRepository>(r);
                var audiobook = repo.GetAudiobookById(audioDownloadRequest.LocalId);

                audiobook.MatchSome(audiobook =>
                {
                    // Refreshes each chapter's downloaded state before it is read, so the
                    // IsDownloaded filter below uses current values.
                    audiobook.UpdateActualDownloadOfAllChapters();

                    var notDownloadedChapters = audiobook.Chapters.Where(x => !x.IsDownloaded).ToList();

                    if (notDownloadedChapters.IsEmpty())
                    {
                        this.LogDebug("HandleDownloadRequest no audio chapters to download");

                        // This return leaves only the lambda, so ListenToNetworkChanges still runs
                        // for a request with nothing to download.
                        return;
                    }

                    this.LogDebug("HandleDownloadRequest enqueue files");

                    var filesToDownload = FilesToDownload(audioDownloadRequest, notDownloadedChapters).ToList();
                    var licenseState = audiobook.CheckLicenseState();

                    // A DownloadSingle request whose chapter is already downloaded or absent
                    // yields an empty list and falls through to HandleDownloadRequestMany with no
                    // items.
                    if (audioDownloadRequest.Kind == AudioDownloadRequestKind.DownloadSingle &&
                        filesToDownload.Any())
                    {
                        HandleDownloadRequestSingle(filesToDownload.First(), licenseState);
                    }
                    else
                    {
                        HandleDownloadRequestMany(filesToDownload, licenseState);
                    }

                    // The queue keeps only this audiobook's items. Items of other books are
                    // removed from the manager and from tracking without cancel events.
                    RemoveDownloadItemsFromOtherBooks(audiobook.RemoteId);

                    // The manager is started only when it is not running, but OnDownloadStart is
                    // raised for every request that leaves something queued.
                    if (_downloadManager.GetQueue().Any())
                    {
                        this.LogDebug("HandleDownloadRequest check if download service is started");

                        if (!_downloadManager.IsStarted)
                        {
                            this.LogDebug("HandleDownloadRequest starting download manager");

                            _downloadManager.Start();
                            OnDownloadStarted();
                        }

                        OnDownloadStart(audioDownloadRequest.LocalId);
                    }
                });

                // Replaces the connectivity subscription and resets the baseline on every handled
                // request, whether or not the audiobook was found.
                ListenToNetworkChanges();
            });
        }
    }

    private void HandleDownloadRequestSingle(AudioFileDownloadItem fileToDownload,
        PublicationLicenseState licenseState)
    {
        if (licenseState == PublicationLicenseState.Valid)
        {
            EnqueueSingle(fileToDownload);
        }
        else
        {
            HandleLicenseError(fileToDownload.AsEnumerable());
        }
    }

    private void HandleDownloadRequestMany(IEnumerable<AudioFileDownloadItem> filesToDownload,
        PublicationLicenseState licenseState)
    {
        if (licenseState == PublicationLicenseState.Valid)
        {
            EnqueueMany(filesToDownload);
        }
        else
        {
            HandleLicenseError(filesToDownload);
        }
    }

    /// <summary>
    /// A license that is not valid empties the whole manager queue, not only this book's items, and
    /// forgets the last request so it can be retried. _downloadList is not touched here. Each
    /// requested chapter gets a LicenseExpired error.
    /// </summary>
    private void HandleLicenseError(IEnumerable<AudioFileDownloadItem> filesToDownload)
    {
        _downloadManager.ClearQueue();
        _downloadManager.WaitForEmptyQueue();
        _lastHandledRequest = Option.None<AudioDownloadRequest>();
        foreach (var item in filesToDownload)
        {
            PublishError(item.LocalId, AudioDownloadError.LicenseExpired);
        }
    }

    private void EnqueueMany(IEnumerable<AudioFileDownloadItem> filesToDownload)
    {
        var filesToDownloadList = filesToDownload.ToList();
        // When the manager returns a reorganization result, only tracking and events are updated.
        // When it returns None, this book's queued items are removed and the list is enqueued in
        // its given order.
        _downloadManager.ReorganizeQueue(filesToDownloadList)
            .Match(HandleReorganizationResult, () =>
            {
                if (filesToDownloadList.Any())
                {
                    ClearQueue(filesToDownloadList.First().AudiobookRemoteId);
                }

                foreach (var item in filesToDownloadList)
                {
                    if (_downloadList.ContainsKey(item.LocalId))
                    {
                        _downloadList.TryRemove(item.LocalId, out _);
                    }

                    // All callers of the enqueue paths run under the request lock, so the ordinals
                    // come out strictly increasing.
                    _downloadList.TryAdd(item.LocalId, (item, _ordinal++));
                    _downloadManager.Enqueue(item);
                    PublishAddedToQueue(item.LocalId);
                }
            });
    }

    /// <summary>
    /// Newly added items are tracked and announced as added; removed items are untracked and
    /// reported as cancelled. Enqueue is not called here.
    /// </summary>
    private void HandleReorganizationResult(ReorganizeQueueResult res)
    {
        foreach (var item in res.NewAddedItems)
        {
            if (_downloadList.ContainsKey(item.LocalId))
            {
                _downloadList.TryRemove(item.LocalId, out _);
            }

            _downloadList.TryAdd(item.LocalId, (item, _ordinal++));
            PublishAddedToQueue(item.LocalId);
        }

        foreach (var item in res.RemovedItems)
        {
            if (_downloadList.ContainsKey(item.LocalId))
            {
                _downloadList.TryRemove(item.LocalId, out _);
            }

            PublishCancel(item.LocalId);
        }
    }

    private void EnqueueSingle(AudioFileDownloadItem fileToDownload)
    {
        if (_downloadList.ContainsKey(fileToDownload.LocalId))
        {
            _downloadList.TryRemove(fileToDownload.LocalId, out _);
        }

        _downloadList.TryAdd(fileToDownload.LocalId, (fileToDownload, _ordinal++));
        _downloadManager.Enqueue(fileToDownload);
        PublishAddedToQueue(fileToDownload.LocalId);
    }

    /// <summary>
    /// Removes only this audiobook's items, matched by remote id, from the manager queue and from
    /// tracking.
    /// </summary>
    private void ClearQueue(long remoteId)
    {
        var queue = _downloadManager.GetQueue().Where(x => x.AudiobookRemoteId == remoteId).ToList();

        if (queue.Any())
            _downloadManager.RemoveAllFromQueue(queue);

        foreach (var audioFileDownloadItem in queue)
        {
            if (_downloadList.TryRemove(audioFileDownloadItem.LocalId, out var item))
                this.LogDebug($"Item with id = {item.downloadObject.LocalId} has been removed from queue");
        }
    }

    /// <summary>
    /// An unknown request kind throws ArgumentOutOfRangeException.
    /// </summary>
    private IEnumerable<AudioFileDownloadItem> FilesToDownload(
        AudioDownloadRequest audioDownloadRequest, IEnumerable<IAudioChapter> notDownloadedChapters)
    {
        switch (audioDownloadRequest.Kind)
        {
            case AudioDownloadRequestKind.DownloadSingle:
                return SingleFile(audioDownloadRequest.ChapterIndex, notDownloadedChapters).AsEnumerable();

            case AudioDownloadRequestKind.FromIndex:
                return AllFilesFromIndex(audioDownloadRequest.ChapterIndex, notDownloadedChapters);

            case AudioDownloadRequestKind.DownloadAll:
                return AllFiles(audioDownloadRequest.ChapterIndex, notDownloadedChapters);

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Normal priority; None when the chapter is already downloaded or no chapter has that
    /// FileIndex.
    /// </summary>
    private Option<AudioFileDownloadItem> SingleFile(int chapterIndex, IEnumerable<IAudioChapter> notDownloadedChapters)
    {
        var chapterToDownload = notDownloadedChapters.FirstOrNone(x => x.FileIndex == chapterIndex);

        return chapterToDownload.Map(item =>
            AudioFileDownloadItem.Create(item, AudioDownloadPriority.Normal));
    }

    /// <summary>
    /// Example with chapterIndex 3 and missing chapters {6, 1, 4, 3}: they sort to 1, 3, 4, 6.
    /// Chapter 3 becomes Immediate, 4 High and 6 Normal, and 1 is left out because it comes before
    /// the index.
    /// </summary>
    private IEnumerable<AudioFileDownloadItem> AllFilesFromIndex(int chapterIndex,
        IEnumerable<IAudioChapter> notDownloadedChapters)
    {
        var notDownloadedChaptersList = notDownloadedChapters.OrderBy(x => x.FileIndex).ToList();

        var files = AllPriorityFiles(chapterIndex, notDownloadedChaptersList).ToList();

        files.AddRange(
            notDownloadedChaptersList.Where(x => x.FileIndex > chapterIndex + 1).Select(item =>
                AudioFileDownloadItem.Create(item, AudioDownloadPriority.Normal)));

        return files;
    }

    /// <summary>
    /// Yields up to two items: the requested chapter as Immediate and the one after it as High.
    /// Either is skipped when it is already downloaded.
    /// </summary>
    private IEnumerable<AudioFileDownloadItem> AllPriorityFiles(int fileIndex,
        IEnumerable<IAudioChapter> notDownloadedChapters)
    {
        var list = notDownloadedChapters.ToList();
        var chapterToDownload = list.FirstOrNone(x => x.FileIndex == fileIndex);

        var files = new List<AudioFileDownloadItem>();

        chapterToDownload.MatchSome(item =>
            files.Add(AudioFileDownloadItem.Create(item, AudioDownloadPriority.Immediate)));

        chapterToDownload = list.FirstOrNone(x => x.FileIndex == fileIndex + 1);

        chapterToDownload.MatchSome(item =>
            files.Add(AudioFileDownloadItem.Create(item, AudioDownloadPriority.High)));

        return files;
    }

    /// <summary>
    /// Appends the chapters before the index as Low after the result of AllFilesFromIndex, keeping
    /// their input order rather than sorting them. In the example above, chapter 1 is added as Low.
    /// </summary>
    private IEnumerable<AudioFileDownloadItem> AllFiles(int chapterIndex,
        IEnumerable<IAudioChapter> notDownloadedChapters)
    {
        var notDownloadedChaptersList = notDownloadedChapters.ToList();
        var files = AllFilesFromIndex(chapterIndex, notDownloadedChaptersList).ToList();

        files.AddRange(
            notDownloadedChaptersList.Where(x => x.FileIndex < chapterIndex)
                .Select(chapter => AudioFileDownloadItem.Create(chapter, AudioDownloadPriority.Low)));

        return files;
    }

    /// <summary>
    /// Keeps only items of the given remote audiobook in the queue; removed items also leave
    /// tracking.
    /// </summary>
    private void RemoveDownloadItemsFromOtherBooks(long remoteId)
    {
        lock (_downloadRequestSync)
        {
            var queue = _downloadManager.GetQueue().Where(x => x.AudiobookRemoteId != remoteId).ToList();
            if (queue.Any())
                _downloadManager.RemoveAllFromQueue(queue);

            foreach (var audioFileDownloadItem in queue)
            {
                if (_downloadList.TryRemove(audioFileDownloadItem.LocalId, out var item))
                    this.LogDebug($"Item with id = {item.downloadObject.LocalId} has been removed from queue");
            }
        }
    }

    /// <summary>
    /// The current connectivity is taken as the baseline before subscribing, so the first change is
    /// compared against the state when listening started.
    /// </summary>
    private void ListenToNetworkChanges()
    {
        _networkState = new NetworkConnectionInfo(_connectivity.IsConnected, _connectivity.ConnectionTypes.ToList()).Some();

        _networkSubscription.Disposable =
            _connectivity.ConnectivityChangedStream
                .DistinctUntilChanged()
                .RunInTaskObserveOnTask()
                .Subscribe(OnNetworkStateChanged);
    }

    /// <summary>
    /// Reacts only while _downloadList has items, and uses the entry it yields first as the
    /// reference item. The checks run in a fixed order and the first match wins: connection lost,
    /// Wi-Fi lost while GSM is present, GSM gained from no connection without Wi-Fi, then Wi-Fi
    /// gained.
    /// </summary>
    private void OnNetworkStateChanged(NetworkConnectionInfo newNetworkState)
    {
        lock (_downloadRequestSync)
        {
            var firstOrNone = _downloadList.FirstOrNone();

            firstOrNone.MatchSome(item =>
            {
                _networkState.MatchSome(lastNetworkState =>
                {
                    if (lastNetworkState.ConnectionLost(newNetworkState))
                    {
                        OnConnectionLost(item);
                        // The returns leave only the inner lambda, so the baseline is still
                        // updated below.
                        return;
                    }

                    if (newNetworkState.HasGsm && lastNetworkState.WifiLost(newNetworkState))
                    {
                        OnWifiLost(item);
                        return;
                    }

                    if (!lastNetworkState.IsConnected && !newNetworkState.HasWifi &&
                        lastNetworkState.GsmGained(newNetworkState))
                    {
                        OnGsmGained(item);
                        return;
                    }

                    if (lastNetworkState.WifiGained(newNetworkState))
                    {
                        OnWifiGained();
                    }
                });

                // When nothing is tracked the baseline is not updated, so the next change seen
                // while items are tracked is compared with an older state.
                _networkState = newNetworkState.Some();
            });
        }
    }

    /// <summary>
    /// The queued ids are captured before clearing. _downloadList keeps its items so a later Wi-Fi
    /// gain can restore them, and each queued chapter gets NoNetworkError.
    /// </summary>
    private void OnConnectionLost(KeyValuePair<Guid, (AudioFileDownloadItem downloadObject, long)> item)
    {
        var queue = GetDownloadQueue();

        _downloadManager.ClearQueue();
        _downloadManager.WaitForEmptyQueue();
        OnConnectionLost(item.Value.downloadObject.AudiobookLocalId);
        foreach (var id in queue)
        {
            PublishError(id, AudioDownloadError.NoNetworkError);
        }
    }

    /// <summary>
    /// If GSM downloads are allowed for the reference audiobook, the queue is rebuilt from
    /// tracking. Otherwise it acts like a connection loss but raises OnWifiConnectionLost. The
    /// result tells which branch ran.
    /// </summary>
    private bool OnWifiLost(KeyValuePair<Guid, (AudioFileDownloadItem downloadObject, long ordinal)> item)
    {
        if (_gsmPermissionService.CanDownloadOnGsm(item.Value.downloadObject.AudiobookLocalId))
        {
            _downloadManager.ClearQueue();
            _downloadManager.WaitForEmptyQueue();

            RestoreDownloadItems();
            return true;
        }

        var queue = GetDownloadQueue();

        _downloadManager.ClearQueue();
        _downloadManager.WaitForEmptyQueue();
        OnWifiConnectionLost(item.Value.downloadObject.AudiobookLocalId);
        foreach (var id in queue)
        {
            PublishError(id, AudioDownloadError.NoNetworkError);
        }

        return false;
    }

    /// <summary>
    /// Same handling as OnWifiLost, including the OnWifiConnectionLost hook, applied when GSM
    /// appears after there was no connection.
    /// </summary>
    private bool OnGsmGained(KeyValuePair<Guid, (AudioFileDownloadItem downloadObject, long ordinal)> item)
    {
        if (_gsmPermissionService.CanDownloadOnGsm(item.Value.downloadObject.AudiobookLocalId))
        {
            _downloadManager.ClearQueue();
            _downloadManager.WaitForEmptyQueue();

            RestoreDownloadItems();
            return true;
        }

        var queue = GetDownloadQueue();

        _downloadManager.ClearQueue();
        _downloadManager.WaitForEmptyQueue();
        OnWifiConnectionLost(item.Value.downloadObject.AudiobookLocalId);
        foreach (var id in queue)
        {
            PublishError(id, AudioDownloadError.NoNetworkError);
        }

        return false;
    }

    /// <summary>
    /// The manager queue is emptied first, so the refill from tracking defines the whole queue.
    /// </summary>
    private void OnWifiGained()
    {
        _downloadManager.ClearQueue();
        _downloadManager.WaitForEmptyQueue();

        RestoreDownloadItems();
    }

    /// <summary>
    /// Items are ordered by Priority descending, by its underlying value, then by ordinal
    /// ascending. Each is announced as added again.
    /// </summary>
    private void RestoreDownloadItems()
    {
        lock (_downloadRequestSync)
        {
            foreach (var item in _downloadList.OrderByDescending(item => item.Value.downloadObject.Priority)
                         .ThenBy(item => item.Value.ordinal))
            {
                _downloadManager.Enqueue(item.Value.downloadObject);
                PublishAddedToQueue(item.Key);
            }
        }
    }

    /// <summary>
    /// Hook for derived types; here it only logs.
    /// </summary>
    protected virtual void OnConnectionLost(Guid audioId)
    {
        this.LogDebug($"OnConnectionLost");
    }

    protected virtual void OnWifiConnectionLost(Guid audioId)
    {
        this.LogDebug($"OnWifiConnectionLost");
    }

    /// <summary>
    /// Content-preparing, HTTP forbidden, not-found and wrong-password errors force-stop the whole
    /// download. A protocol exception only untracks the failing item. Every error event is then
    /// published as a GeneralError carrying the manager's error.
    /// </summary>
    private async Task HandleDownloadEvent(DownloadManagerEvent<AudioFileDownloadItem> downloadEvent)
    {
        Log.DebugInfo(this, $"{nameof(HandleDownloadEvent)} event: {downloadEvent.EventType}");

        switch (downloadEvent.EventType)
        {
            case DownloadManagerEventType.DownloadStarted:
                OnAudioChapterDownloadStarted(downloadEvent.LocalId);
                PublishDownloading(downloadEvent.Source);
                break;

            case DownloadManagerEventType.DownloadError:
                if (downloadEvent.Error.Map(e => e.IsContentPreparingError() || e.IsDownloadHttpForbiddenError() ||
                                                 e.IsDownloadHttpNotFoundError() || e.IsWrongPasswordError()).ValueOr(false))
                {
                    await StopDownload(true);
                }

                if (downloadEvent.Error.Map(e => e.IsProtocolException()).ValueOr(false))
                {
                    _downloadList.TryRemove(downloadEvent.LocalId, out _);
                }

                PublishError(downloadEvent.Source, AudioDownloadError.GeneralError(downloadEvent.Error.ValueOrFailure()));
                break;

            case DownloadManagerEventType.DownloadFinished:
                // Stored before HandleDownloadFinished, which acts only when this stored source
                // matches the event's id.
                _lastFinishedDownloadSource = downloadEvent.Source.Some();

                if(_downloadList.TryRemove(downloadEvent.LocalId, out var item))
                    this.LogDebug($"Downloading for item with id = {item} has been finished");

                HandleDownloadFinished(downloadEvent.LocalId, false);

                // The run ends when its queue empties.
                if (_downloadList.IsEmpty)
                    OnDownloadFinished();
                break;

            case DownloadManagerEventType.DownloadProgress:
                UpdateDownloadProgress(downloadEvent.Source, downloadEvent.Progress);
                break;

            case DownloadManagerEventType.DownloadCancel:
                PublishCancel(downloadEvent.Source);
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Marks the chapter and publishes finished only for the last finished source with this id.
    /// SetAudiobookDownloaded calls it again with forceRefresh true.
    /// </summary>
    private void HandleDownloadFinished(Guid localId, bool forceRefresh)
    {
        this.LogDebug($"{nameof(HandleDownloadFinished)} forceRefresh: {forceRefresh}");

        _lastFinishedDownloadSource
            .Where(source => source.LocalId == localId)
            .MatchSome(source =>
            {
                MarkAudioChapterAsDownloaded(source, forceRefresh);
                PublishFinished(source);
            });
    }

    /// <summary>
    /// The batch keeps the highest progress per audiobook and the last progress per chapter.
    /// Example: (A, c1, 40), (A, c1, 60), (A, c2, 10) gives audiobook A 60, c1 60 and c2 10. All
    /// writes share one transaction.
    /// </summary>
    private void HandleUpdateProgressRequest(IList<(Guid AudiobookId, Guid AudioChapterId, int Progress)> buffer)
    {
        Log.DebugInfo(this, nameof(HandleUpdateProgressRequest));

        var audiobooksUpdates = buffer.GroupBy(x => x.AudiobookId).Select(g => g.OrderByDescending(x => x.Progress).First()).Select(x => (x.AudiobookId, x.Progress)).ToList();
        var audioChapterUpdates = buffer.GroupBy(x => x.AudioChapterId).Select(g => g.Last()).Select(x => (x.AudioChapterId, x.Progress)).ToList();
        
        _realmFactory.WithRealm(realm =>
        {
            var publicationRepo = _realmFactory.GetRealmRepository<IPublicationRepository>(realm);
            var audioChapterRepo = _realmFactory.GetRealmRepository<IAudioChapterRepository>(realm);
            
            realm.RunInTransaction(() =>
            {
                foreach (var (audiobookId, progress) in audiobooksUpdates)
                {
                    // Publications already at 100 are skipped. A value of exactly 100 also
                    // schedules SetAudiobookDownloaded. MarkAudioChapterAsDownloaded pushes 100
                    // for its chapter, so a batch holding a finished chapter reaches this branch
                    // while the audiobook is below 100.
                    publicationRepo.GetPublicationById(audiobookId).Where(publication => publication.DownloadProgress < 100)
                        .MatchSome(publication =>
                        {
                            publication.UpdateDownloadProgress(progress);

                            if (progress == 100)
                                SetAudiobookDownloaded(publication.LocalId);
                        });
                }

                foreach (var (audioChapterId, progress) in audioChapterUpdates)
                {
                    audioChapterRepo.GetById(audioChapterId).MatchSome(chapter =>
                    {
                        chapter.UpdateDownloadProgress(progress);
                    });
                }
            });
        });
    }

    protected virtual void OnAudioChapterDownloadStarted(Guid localId)
    {
        this.LogDebug($"OnAudioChapterDownloadStarted localId:{localId}");
    }

    /// <summary>
    /// Writes progress 100 through a UI-scheduled observable. Afterwards, if the last finished
    /// source belongs to this audiobook, the finish handling runs again with forceRefresh, and the
    /// source is cleared so it cannot match again. Errors are only logged.
    /// </summary>
    private void SetAudiobookDownloaded(Guid localId)
    {
        this.LogDebug($"SetAudiobookDownloaded");
        ObservableFactory.CreateUnit(() =>
        {
            _realmFactory.WhenExists<IPublication>(localId, publication => publication.UpdateDownloadProgress(100));
        }).RunInUIObserveOnUI().Subscribe(_ =>
        {
            _lastFinishedDownloadSource
                .Where(source => source.AudiobookLocalId == localId)
                .MatchSome(source => HandleDownloadFinished(source.LocalId, true));
            _lastFinishedDownloadSource = Option.None<AudioFileDownloadItem>();
        }, e =>
        {
            this.LogDebug(e.Message);
        });
    }

    private void MarkAudioChapterAsDownloaded(AudioFileDownloadItem item, bool forceRefresh)
    {
        this.LogDebug(
            $"MarkAudioChapterAsDownloaded audiobookId={item.AudiobookRemoteId} fileIndex={item.FileIndex}, forceRefresh={forceRefresh}");
        
        // The 100 progress is queued first and reaches the database with the next batch.
        _updateProgressStream.OnNext((item.AudiobookLocalId, item.LocalId, 100));

        _realmFactory.WithRealm(realm =>
        {
            var publicationRepo = _realmFactory.GetRealmRepository<IPublicationRepository>(realm);

            // Evaluated before the chapter is written as downloaded, so it has a value only when
            // no chapter of the book was downloaded yet. That makes the refresh and analytics
            // below fire for the first finished chapter.
            var audiobook = publicationRepo.GetAudiobookById(item.AudiobookLocalId)
                .Where(audiobook => audiobook.Chapters.All(c => !c.IsDownloaded));

            Option<Guid> pubId = audiobook.Map(audiobook =>
                audiobook.LinkedEbook.Map(le => le.LocalId).ValueOr(item.AudiobookLocalId));

            _realmFactory.GetRealmRepository<IWriteRepository<IAudioChapter>>(realm).Write(item.LocalId,
                chapter => { chapter.MarkAsDownloaded(); });

            pubId.Match(pubId =>
            {
                _notificationController.PublicationForceRefresh(pubId);
                var pub = _realmFactory.GetById<IPublication>(realm, pubId);
                pub.MatchSome(p =>
                {
                    AnalyticsEvents.AudiobookDownloaded.Publish(p.Title, p.Author, p.RemoteId);
                });
            }, () =>
            {
                // Later chapters refresh only when forced, targeting the linked ebook when there
                // is one, else the audiobook.
                if (forceRefresh)
                {
                    var downloadedPubId = publicationRepo.GetAudiobookById(item.AudiobookLocalId)
                        .Map(audiobook =>
                            audiobook.LinkedEbook.Map(le => le.LocalId).ValueOr(item.AudiobookLocalId));
                    downloadedPubId.MatchSome(downloadedPubId =>
                        _notificationController.PublicationForceRefresh(downloadedPubId)
                    );
                }
            });
        });
    }

    private void UpdateDownloadProgress(AudioFileDownloadItem source, int progress)
    {
        Log.DebugInfo(this,
            $"UpdateDownloadProgress audiobookId={source.AudiobookRemoteId} fileIndex={source.FileIndex} progress={progress}");

        // Progress is not written here; it goes to the buffered stream.
        _updateProgressStream.OnNext((source.AudiobookLocalId, source.LocalId, progress));
    }

    /// <summary>
    /// Publishes only when armed. The base notification and the end of network listening also need
    /// _downloadList to be empty. The last request is reset either way, so the same request can
    /// start a new run.
    /// </summary>
    protected override void OnDownloadFinished()
    {
        if (!_needPublishDownloadFinished)
            return;

        _needPublishDownloadFinished = false;

        if (_downloadList.IsEmpty)
        {
            _networkSubscription.Disposable = Disposable.Empty;
            base.OnDownloadFinished();
        }

        lock (_downloadRequestStream)
        {
            _lastHandledRequest = Option.None<AudioDownloadRequest>();
        }
    }

    /// <summary>
    /// Ids of chapters currently in the manager queue, not of the tracked ones.
    /// </summary>
    protected override ISet<Guid> GetDownloadQueue()
    {
        return new HashSet<Guid>(_downloadManager.GetQueue().Select(x => x.LocalId));
    }
}
