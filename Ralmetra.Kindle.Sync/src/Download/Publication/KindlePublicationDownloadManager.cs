/*
 * Writes publication downloads to local storage by reacting to download-manager callbacks. On
 * start it makes sure the target directory exists and marks the publication as already downloaded.
 * When the response stream arrives it opens the destination file and keeps it in a per-item map,
 * seeking first for resumed downloads. Each read chunk is appended to that file, and finish, error
 * and cancel all close and drop it. On finish the publication's text length is updated; if that
 * fails, the device's content is removed and an error is published instead of a finish.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Daltevan.DownloadManager;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Domain.Publications;
using Ralmetra.Kindle.Sync.Exceptions;
using Ralmetra.Kindle.Sync.Extensions;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Kindle.Sync.Download.Publication
{
    public class KindlePublicationDownloadManager : KindleReactiveDownloadManager<KindlePublicationDownloadItem>, IKindlePublicationDownloadManager
    {
        private readonly IContainer _container;
        private readonly IKindleExtendedStorageManager _kindleStorageManager;
        private readonly IKindleConnectivity _kindleConnectivity;
        private readonly IKindleRealmFactory _kindleRealmFactory;
        private readonly IKindleRemoveFileWorkflow _kindleRemoveFileWorkflow;
        /// <summary>
        /// One open destination stream per item. Entries are added in OnStreamReceived and removed
        /// and disposed in CloseFileStream; chunk writes look them up here.
        /// </summary>
        private readonly ConcurrentDictionary<KindlePublicationDownloadItem, Stream> _openStreams = new();

        public KindlePublicationDownloadManager(IContainer container) : base(new ListQueueManager<KindlePublicationDownloadItem>(), new KindleDownloadEventManager<KindlePublicationDownloadItem>())
        {
            // A null container throws before any dependency is resolved. Every collaborator is
            // resolved once here and reused for the manager's lifetime.
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _kindleStorageManager = container.Resolve<IKindleExtendedStorageManager>();
            _kindleConnectivity = container.Resolve<IKindleConnectivity>();
            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
            _kindleRemoveFileWorkflow = container.Resolve<IKindleRemoveFileWorkflow>();
        }

        /// <summary>
        /// The receiver is resolved from the container on each request; the item itself is not used
        /// to choose it.
        /// </summary>
        protected override IDownloadStreamReceiver<KindlePublicationDownloadItem> OnDownloadStreamRequested(KindlePublicationDownloadItem downloadItem)
        {
            return _container.Resolve<IDownloadStreamReceiver<KindlePublicationDownloadItem>>();
        }

        public override Task OnStreamChunkRead(FileDownloadManagerItemChunkReadEventArgs e)
        {
            try
            {
                this.LogDebug($"{nameof(OnStreamChunkRead)} {nameof(e.ChunkLength)}={e.ChunkLength} {nameof(e.StreamOffset)}={e.StreamOffset}");

                // Chunks for items of any other type are ignored.
                if (e.DownloadItem is KindlePublicationDownloadItem item)
                {
                    // The indexer needs OnStreamReceived to have stored a stream for this item
                    // first; if it has not, the lookup throws and the catch below logs and
                    // rethrows. Chunks are written at the stream's current position, which a
                    // resume seek may have moved.
                    _openStreams[item].Write(e.ChunkBuffer, 0, e.ChunkLength);
                }
            }
            catch (Exception ex)
            {
                this.LogWarning($"{nameof(OnStreamChunkRead)} exception: {ex}");
                // Unlike the other handlers, write failures are rethrown so the caller sees them.
                throw;
            }

            return Task.CompletedTask;
        }

        protected override void OnItemDownloadStarted(DownloadManagerItemEventArgs<KindlePublicationDownloadItem> e)
        {
            try
            {
                var item = e.DownloadItem;
                this.LogDebug($"{nameof(OnItemDownloadStarted)} {nameof(item.LocalId)}={item.LocalId} {nameof(item.RemoteId)}={item.RemoteId} {nameof(item.SourceUri)}={item.SourceUri}");

                PublishDownloadStarted(item);

                // GetDirectoryName can return null, for example for a root path; SomeNotNull then
                // skips directory creation entirely.
                Path.GetDirectoryName(item.DestinationFileName)
                    .SomeNotNull()
                    .MatchSome(outputDir =>
                    {
                        if (_kindleStorageManager.DirectoryExists(outputDir))
                        {
                            return;
                        }

                        this.LogDebug($"{nameof(OnItemDownloadStarted)} creating directory");
                        _kindleStorageManager.CreateDirectory(outputDir);
                    });

                // The publication is marked here and again in OnItemDownloadFinished.
                MarkPublicationAsAlreadyDownloaded(e.DownloadItem);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so a failure in this handler does not reach
                // the caller.
                this.LogReport(ex, $"{nameof(OnItemDownloadStarted)} exception");
            }
        }

        private void MarkPublicationAsAlreadyDownloaded(KindleDownloadItem downloadItem)
        {
            _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(repository =>
            {
                // A publication missing from the repository leaves the lambda with nothing to do.
                var publicationOption = repository.GetPublicationById(downloadItem.LocalId);

                publicationOption.MatchSome(publication =>
                {
                    publication.MarkAsAlreadyDownloadedInUnlimited();
                });
            });
        }

        protected override void OnStreamReceived(FileDownloadManagerItemStreamReceivedEventArgs e)
        {
            try
            {
                if (e.DownloadItem is not KindlePublicationDownloadItem item)
                {
                    return;
                }

                this.LogDebug($"{nameof(OnStreamReceived)} {nameof(item.LocalId)}={item.LocalId} {nameof(item.RemoteId)}={item.RemoteId} {nameof(item.SourceUri)}={item.SourceUri}");

                var fileStream = _kindleStorageManager.OpenFileWrite(item.DestinationFileName);
                // TryAdd keeps an existing entry for the same item, so only the first stream
                // stored for it is used by chunk writes and closing.
                _openStreams.TryAdd(item, fileStream);

                // A start offset of zero or less means the file is written from the beginning, and
                // an offset equal to the full size also skips the seek. Example: DownloadSize 1000
                // and offset 400 seeks to byte 400, so later chunks continue from there.
                if (e.StreamStartOffset <= 0 ||
                    e.StreamStartOffset == item.UrlInfo.DownloadSize)
                {
                    this.LogDebug($"{nameof(OnStreamReceived)} {nameof(e.StreamStartOffset)}={e.StreamStartOffset}, {nameof(item.UrlInfo.DownloadSize)}={item.UrlInfo.DownloadSize} returning");
                    return;
                }

                fileStream.Seek(e.StreamStartOffset, SeekOrigin.Begin);
            }
            catch (Exception ex)
            {
                this.LogReport(ex, $"{nameof(OnStreamReceived)} exception");
            }
        }

        protected override void OnItemDownloadFinished(DownloadManagerItemEventArgs<KindlePublicationDownloadItem> e)
        {
            try
            {
                var item = e.DownloadItem;
                this.LogDebug($"{nameof(OnItemDownloadFinished)} {nameof(item.LocalId)}={item.LocalId} {nameof(item.RemoteId)}={item.RemoteId} {nameof(item.SourceUri)}={item.SourceUri}");

                MarkPublicationAsAlreadyDownloaded(item);

                // The stream is closed before the text length is read from the written content's
                // publication record.
                CloseFileStream(item);

                var updateResult = UpdateTextLength(item);

                // UpdateTextLength yields Some(false) when the publication is missing or its
                // update returns false, and an error value when the update produced an exception.
                // Either case is treated as a failed download.
                if (updateResult.Contains(false) ||
                    updateResult.HasError())
                {
                    // The Some branch builds an exception without an inner cause, while the error
                    // branch wraps the update's own exception.
                    var exception = updateResult.Match(
                        _ => new KindleTextLengthUpdateFailedException(),
                        updateException => new KindleTextLengthUpdateFailedException(updateException));

                    this.LogReport(exception, "OnItemDownloadFinished text length update failed");

                    // Downloaded content is removed, then progress is reset to 0, then the error
                    // is published, so listeners see the reset before the failure.
                    _kindleRemoveFileWorkflow.RemovePublicationContentForDevice(item.LocalId, item.KindleDeviceSerialNumber);

                    PublishDownloadProgress(item, 0);
                    PublishDownloadError(item, exception);
                }
                else
                {
                    PublishDownloadFinish(item);
                }
            }
            catch (Exception ex)
            {
                this.LogReport(ex, $"{nameof(OnItemDownloadFinished)} exception");
            }
        }

        private Option<bool, Exception> UpdateTextLength(KindleDownloadItem downloadItem)
        {
            return _kindleRealmFactory.UseRepository<IKindlePublicationRepository, Option<bool, Exception>>(repository =>
            {
                var publicationOption = repository.GetPublicationById(downloadItem.LocalId);
                // When no publication exists, ValueOr supplies Some(false), which the caller
                // treats as a failed update.
                return publicationOption.Map(publication => publication.UpdateTextLength(downloadItem.KindleDeviceSerialNumber)).ValueOr(Option.Some<bool, Exception>(false));
            });
        }

        private void CloseFileStream(KindlePublicationDownloadItem item)
        {
            // TryRemove makes a second close for the same item a no-op, for example an error
            // followed by a cancel.
            if (_openStreams.TryRemove(item, out var stream))
            {
                try
                {
                    stream.Dispose();
                }
                catch (Exception ex)
                {
                    // Dispose failures are only logged, so the calling handler continues and still
                    // publishes its event.
                    this.LogError($"{nameof(CloseFileStream)} dispose exception", ex);
                }
            }
        }

        protected override void OnItemDownloadError(DownloadManagerItemErrorEventArgs<KindlePublicationDownloadItem> e)
        {
            try
            {
                var item = e.DownloadItem;
                this.LogDebug($"{nameof(OnItemDownloadError)} {nameof(item.LocalId)}={item.LocalId} {nameof(item.RemoteId)}={item.RemoteId} {nameof(item.SourceUri)}={item.SourceUri}");

                // OnError runs before CanRetry is read, so the retry check sees the item's state
                // after this failure.
                item.OnError();

                // The stream is closed before any retry, so a retried download opens a fresh one
                // through OnStreamReceived.
                CloseFileStream(item);

                if (item.CanRetry &&
                    _kindleConnectivity.IsConnected)
                {
                    this.LogDebug($"{nameof(OnItemDownloadError)} retry {nameof(item.SourceUri)}={item.SourceUri}");
                    // EnqueueOnTop puts the item back at the front of the queue, and no error is
                    // published for this attempt.
                    EnqueueOnTop(item);
                    return;
                }

                PublishDownloadError(item, e.Error);
            }
            catch (Exception ex)
            {
                this.LogReport(ex, $"{nameof(OnItemDownloadError)} exception");
            }
        }

        protected override void OnItemDownloadProgress(DownloadManagerItemProgressEventArgs<KindlePublicationDownloadItem> e)
        {
            var item = e.DownloadItem;
            this.LogDebug($"{nameof(OnItemDownloadProgress)} {nameof(item.RemoteId)}={item.RemoteId} {nameof(e.Progress)}={e.Progress}");

            // Progress values that ToOption turns into none are not published. This handler has no
            // catch, so exceptions from publishing reach the caller.
            e.Progress.ToOption().MatchSome(progress =>
            {
                PublishDownloadProgress(item, progress);
            });
        }

        protected override void OnItemDownloadCancelled(DownloadManagerItemEventArgs<KindlePublicationDownloadItem> e)
        {
            try
            {
                var item = e.DownloadItem;
                this.LogDebug($"{nameof(OnItemDownloadCancelled)} {nameof(item.LocalId)}={item.LocalId} {nameof(item.RemoteId)}={item.RemoteId} {nameof(item.SourceUri)}={item.SourceUri}");

                // Cancellation only closes the stream and publishes the cancel; the publication is
                // not marked and the text length is not updated.
                CloseFileStream(item);

                PublishDownloadCancel(item);
            }
            catch (Exception ex)
            {
                this.LogReport(ex, $"{nameof(OnItemDownloadCancelled)} exception");
            }
        }
    }
}
