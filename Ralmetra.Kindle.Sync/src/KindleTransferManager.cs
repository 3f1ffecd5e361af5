/*
 * Runs a Kindle transfer request as one step at a time, allowing only one transfer at once. The
 * steps are removing content from the device and purging it, downloading missing publications,
 * copying them to the device, refreshing statuses and updating the license. Transfer hands the
 * lock, the in-progress flag, a setter that also feeds IsTransferring, a busy error and
 * InvokeTransfer to KindleRequestHandler, then publishes each result as a TransferFinished event.
 * InvokeTransfer runs every step under _transferLock and turns any exception into a GeneralError
 * result. DownloadContent filters out publications already stored, then blocks until the download
 * queue reports empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Extensions;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync.Download.Cover;
using Ralmetra.Kindle.Sync.Download.Publication;
using Ralmetra.Kindle.Sync.Errors;
using Ralmetra.Kindle.Sync.Events;
using Ralmetra.Kindle.Sync.License;
using Ralmetra.Kindle.Sync.Shelves;
using Ralmetra.Kindle.Sync.Transfer;
using Ralmetra.Mobile.IoC;
using Optional;
using static Optional.OptionExtensions;

namespace Ralmetra.Kindle.Sync
{
    public class KindleTransferManager : IKindleTransferManager
    {
        private readonly IKindleConnectivity _connectivity;
        private readonly IKindlePublicationStatusService _kindlePublicationStatusService;
        private readonly IKindlePublicationDownloadService _kindlePublicationDownloadService;
        private readonly IKindleRealmFactory _kindleRealmFactory;
        private readonly IKindlePublicationTransferService _kindlePublicationTransferService;
        private readonly IKindleDeviceLicenseManager _kindleDeviceLicenseManager;
        private readonly IKindleContentPurgeWorkflow _kindleContentPurgeWorkflow;
        /// <summary>
        /// Written on the calling thread and read inside the queue-empty subscription, so it is
        /// volatile and acts as a gate between those threads.
        /// </summary>
        private volatile bool _publicationDownloadRequested;
        private volatile bool _isTransferring;
        private readonly object _transferLock = new object();
        /// <summary>
        /// Starts at false. As a BehaviorSubject it replays the latest value, so a new subscriber
        /// learns at once whether a transfer is running.
        /// </summary>
        private readonly ISubject<bool> _isTransferringStream = new BehaviorSubject<bool>(false);

        public KindleTransferManager(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _connectivity = container.Resolve<IKindleConnectivity>();
            _kindlePublicationStatusService = container.Resolve<IKindlePublicationStatusService>();
            _kindlePublicationDownloadService = container.Resolve<IKindlePublicationDownloadService>();
            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
            _kindlePublicationTransferService = container.Resolve<IKindlePublicationTransferService>();
            _kindleDeviceLicenseManager = container.Resolve<IKindleDeviceLicenseManager>();
            _kindleContentPurgeWorkflow = container.Resolve<IKindleContentPurgeWorkflow>();
        }

        /// <summary>
        /// AsObservable hides the subject, so callers can watch the flag but cannot push values
        /// into it.
        /// </summary>
        public IObservable<bool> IsTransferring => _isTransferringStream.AsObservable();

        public IObservable<Option<Guid, KindleTransferError>> Transfer(KindleTransferRequest transferRequest)
        {
            if (transferRequest == null)
            {
                throw new ArgumentNullException(nameof(transferRequest));
            }

            this.LogDebug("Transfer started");

            // The setter updates the flag and the stream together, so IsTransferring always
            // matches the state the handler checks.
            return KindleRequestHandler
                .HandleSingleRequestWithNotification(_transferLock,
                    () => _isTransferring,
                    inProgress =>
                    {
                        _isTransferring = inProgress;
                        _isTransferringStream.OnNext(inProgress);
                    },
                    () => KindleTransferError.AlreadyInProgress(transferRequest.RequestId),
                    () => InvokeTransfer(transferRequest))
                .Do(KindleSyncEvents.TransferFinished.Publish);
        }

        private Option<Guid, KindleTransferError> InvokeTransfer(KindleTransferRequest transferRequest)
        {
            var transferRequestId = transferRequest.RequestId;
            try
            {
                lock (_transferLock)
                {
                    if (!_connectivity.IsConnected)
                    {
                        return Option.None<Guid, KindleTransferError>(KindleTransferError.NoNetwork(transferRequestId));
                    }

                    // Deletion and purge run before any download, so the same publications are
                    // removed from the device and from local storage first.
                    _kindlePublicationTransferService.DeleteContentFromDevice(transferRequest.PublicationToDeleteRemoteIds);
                    _kindleContentPurgeWorkflow.PurgeContentByRemoteId(transferRequest.PublicationToDeleteRemoteIds);

                    // Downloading has to finish before the copy, because CopyContentToDevice is
                    // given the same ids that were just fetched.
                    DownloadContent(transferRequest.PublicationToDownloadRemoteIds);
                    _kindlePublicationTransferService.CopyContentToDevice(transferRequest.PublicationToDownloadRemoteIds);

                    // When UpdateStatuses returns no changes, the license update is skipped. The
                    // request id is still returned as a success.
                    var updatedStatuses = _kindlePublicationStatusService.UpdateStatuses();
                    if (updatedStatuses.IsEmpty())
                    {
                        return transferRequest.RequestId.Some<Guid, KindleTransferError>();
                    }

                    _kindleDeviceLicenseManager.UpdateLicense(updatedStatuses);
                }

                return transferRequest.RequestId.Some<Guid, KindleTransferError>();
            }
            catch (Exception ex)
            {
                // Any failure in any step, including ones thrown while holding the lock, ends as a
                // None carrying the request id. Steps that already ran are not undone.
                return Option.None<Guid, KindleTransferError>(KindleTransferError.GeneralError(ex, transferRequestId));
            }
        }

        private void DownloadContent(IReadOnlyCollection<long> publicationRemoteIds)
        {
            this.LogDebug($"{nameof(DownloadContent)} started");

            try
            {
                // An empty id list returns before the repository is queried.
                if (!publicationRemoteIds.Any())
                {
                    return;
                }

                var toDownload = FilterPublicationsToDownload(publicationRemoteIds);
                if (!toDownload.Any())
                {
                    this.LogDebug($"{nameof(DownloadContent)} no publication to download");
                    return;
                }

                DownloadPublications(toDownload);
            }
            finally
            {
                this.LogDebug($"{nameof(DownloadContent)} finished");
            }
        }

        private IReadOnlyCollection<long> FilterPublicationsToDownload(IReadOnlyCollection<long> publicationRemoteIds)
        {
            // An id is kept when the lookup finds nothing, because All over an empty Option
            // sequence is true, or when the stored publication's Exists() is false. Example: id 5
            // missing from the database is kept, while id 7 stored with Exists() true is dropped.
            return _kindleRealmFactory.UseRepository<IKindlePublicationRepository, IReadOnlyCollection<long>>(repository =>
                publicationRemoteIds.Where(id => repository.GetPublicationByRemoteId(id).ToEnumerable().All(p => !p.Exists()))
                    .ToArray());
        }

        /// <summary>
        /// Blocks the calling thread until the download queue reports empty after at least one
        /// request was accepted, unless it is empty already once all requests are made.
        /// </summary>
        private void DownloadPublications(IEnumerable<long> publicationToDownloadIds)
        {
            var emptyQueueEvent = new ManualResetEventSlim(false);
            // The flag is reset before subscribing, so queue-empty signals raised while requests
            // are still being made are filtered out by the Where below.
            _publicationDownloadRequested = false;

            // Disposing at the end of the using block drops the subscription once waiting is over.
            // That way a later call's signals never reach this event.
            using (_kindlePublicationDownloadService.DownloadQueueEmptyStream
                .ObserveOnTask()
                .Where(_ => _publicationDownloadRequested)
                .Subscribe(_ =>
                {
                    emptyQueueEvent.Set();
                }))
            {
                // ToList forces RequestDownload to run for every id before Any is evaluated.
                // Without it, Any would stop at the first true and the remaining ids would never
                // be requested.
                var scheduled = publicationToDownloadIds
                    .Select(publicationId => _kindlePublicationDownloadService.RequestDownload(publicationId)).ToList()
                    .Any(x => x);

                // Only from here on can a queue-empty notification set the event.
                _publicationDownloadRequested = true;
                if (scheduled && _kindlePublicationDownloadService.DownloadQueue.Any())
                {
                    // Wait happens only if some request was accepted and the queue still holds a
                    // book. If none were, or the queue emptied before the flag was set (its signal
                    // filtered out), the queue may never signal again and this call would hang.
                    emptyQueueEvent.Wait();
                }
            }
        }
    }
}
