using Ralmetra.Core.Utils.Client;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync.Download.Publication;
using Ralmetra.Kindle.Sync.Errors;
using Optional;

namespace Ralmetra.Kindle.Sync.Events;

/// <summary>
/// Kindle events
/// </summary>
public static class KindleSyncEvents
{
    /// <summary>
    /// Start copying publications to device event
    /// </summary>
    public class ContentCopyStarted
    {
        /// <summary>
        /// Private so the single shared Instance is the only object of this type; subscribers can
        /// tell events apart by type alone, as the event carries no data.
        /// </summary>
        private ContentCopyStarted()
        {
        }

        /// <summary>
        /// One instance is reused for every Publish call, so subscribers must not rely on reference
        /// inequality between two occurrences of this event.
        /// </summary>
        private static readonly ContentCopyStarted Instance = new();

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish() => EventsHub.Publish(Instance);
    }

    /// <summary>
    /// Finished copying publications to device event
    /// </summary>
    public class ContentCopyFinished
    {
        private ContentCopyFinished()
        {
        }

        /// <summary>
        /// Shared instance reused on every publish, as with ContentCopyStarted; the event has no
        /// state, so sharing it cannot leak data between publishes.
        /// </summary>
        private static readonly ContentCopyFinished Instance = new();

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish() => EventsHub.Publish(Instance);
    }

    /// <summary>
    /// Copying publications to device progress event
    /// </summary>
    public class ContentCopyProgress
    {
        /// <summary>
        /// Progress is stored as given with no range check, so a caller passing a negative value or
        /// one above any expected maximum reaches subscribers unchanged.
        /// </summary>
        private ContentCopyProgress(int progress)
        {
            Progress = progress;
        }

        /// <summary>
        /// Copying progress
        /// </summary>
        public int Progress { get; }

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish(int progress) => EventsHub.Publish(new ContentCopyProgress(progress));
    }

    /// <summary>
    /// Error during sync event
    /// </summary>
    public class ContentCopyError
    {
        private ContentCopyError(long remoteId, string publicationTitle)
        {
            RemoteId = remoteId;
            // A null title fails here, inside Publish, before anything reaches the hub, so a null
            // title is never published.
            PublicationTitle = publicationTitle ?? throw new ArgumentNullException(nameof(publicationTitle));
        }

        /// <summary>
        /// Publication remote id
        /// </summary>
        public long RemoteId { get; }

        /// <summary>
        /// Publication title
        /// </summary>
        public string PublicationTitle { get; }

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish(long remoteId, string publicationTitle) => EventsHub.Publish(new ContentCopyError(remoteId, publicationTitle));
    }

    /// <summary>
    /// Deleting publications from device progress event
    /// </summary>
    public class ContentDeleteProgress
    {
        /// <summary>
        /// No range check on progress here either; the value is passed to subscribers exactly as
        /// the caller gives it.
        /// </summary>
        private ContentDeleteProgress(int progress)
        {
            Progress = progress;
        }

        /// <summary>
        /// Deleting progress
        /// </summary>
        public int Progress { get; }

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish(int progress) => EventsHub.Publish(new ContentDeleteProgress(progress));
    }

    /// <summary>
    /// Start deleting publications from device event
    /// </summary>
    public class ContentDeleteStarted
    {
        private ContentDeleteStarted()
        {
        }

        /// <summary>
        /// Shared stateless instance, reused on every publish of a delete start.
        /// </summary>
        private static readonly ContentDeleteStarted Instance = new();

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish() => EventsHub.Publish(Instance);
    }

    /// <summary>
    /// Finished deleting publications from device event
    /// </summary>
    public class ContentDeleteFinished
    {
        private ContentDeleteFinished()
        {
        }

        /// <summary>
        /// Shared stateless instance, reused on every publish of a delete finish.
        /// </summary>
        private static readonly ContentDeleteFinished Instance = new();

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish() => EventsHub.Publish(Instance);
    }

    /// <summary>
    /// Adding publication to download queue event
    /// </summary>
    public class ContentDownloadStarted
    {
        private ContentDownloadStarted(KindlePublicationDownloadItem downloadItem)
        {
            // The download item is required; a null item throws before publishing, so subscribers
            // may read DownloadItem without a null check.
            DownloadItem = downloadItem ?? throw new ArgumentNullException(nameof(downloadItem));
        }

        /// <summary>
        /// Downloaded item
        /// </summary>
        public KindlePublicationDownloadItem DownloadItem { get; }

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish(KindlePublicationDownloadItem downloadItem) => EventsHub.Publish(new ContentDownloadStarted(downloadItem));
    }

    /// <summary>
    /// Error during content download event
    /// </summary>
    public class ContentDownloadError
    {
        private ContentDownloadError(long remoteId, string publicationTitle, KindlePublicationDownloadError publicationDownloadError)
        {
            // Title and error are checked here, so a failed download with a null error object
            // throws instead of publishing; the remote id is a value type and needs no check.
            PublicationTitle = publicationTitle ?? throw new ArgumentNullException(nameof(publicationTitle));
            RemoteId = remoteId;
            PublicationDownloadError = publicationDownloadError ?? throw new ArgumentNullException(nameof(publicationDownloadError));
        }

        /// <summary>
        /// Publication title
        /// </summary>
        public string PublicationTitle { get; }

        /// <summary>
        /// Publication remote id
        /// </summary>
        public long RemoteId { get; }

        /// <summary>
        /// Error type
        /// </summary>
        public KindlePublicationDownloadError PublicationDownloadError { get; }


        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish(long remoteId, string publicationTitle, KindlePublicationDownloadError publicationDownloadError) =>
            EventsHub.Publish(new ContentDownloadError(remoteId, publicationTitle, publicationDownloadError));
    }

    /// <summary>
    /// Progress of item downloading event
    /// </summary>
    public class ContentDownloadProgress
    {
        private ContentDownloadProgress(KindlePublicationDownloadItem downloadItem, int progress)
        {
            // Progress is not validated; only the item is, so a null item stops the event while
            // any integer progress passes through.
            DownloadItem = downloadItem ?? throw new ArgumentNullException(nameof(downloadItem));
            Progress = progress;
        }

        /// <summary>
        /// Downloaded item
        /// </summary>
        public KindlePublicationDownloadItem DownloadItem { get; }

        /// <summary>
        /// Downloading progress
        /// </summary>
        public int Progress { get; }

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish(KindlePublicationDownloadItem downloadItem, int progress) => EventsHub.Publish(new ContentDownloadProgress(downloadItem, progress));
    }

    /// <summary>
    /// Item downloading finished event
    /// </summary>
    public class ContentDownloadFinished
    {
        private ContentDownloadFinished(KindlePublicationDownloadItem downloadItem)
        {
            // Finished events always carry the item, which lets subscribers match them against the
            // item from the earlier ContentDownloadStarted.
            DownloadItem = downloadItem ?? throw new ArgumentNullException(nameof(downloadItem));
        }

        /// <summary>
        /// Downloaded item
        /// </summary>
        public KindlePublicationDownloadItem DownloadItem { get; }

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish(KindlePublicationDownloadItem downloadItem) => EventsHub.Publish(new ContentDownloadFinished(downloadItem));
    }

    /// <summary>
    /// Transfer request was received by client
    /// </summary>
    public class TransferRequested
    {
        private TransferRequested(KindleTransferRequest request)
        {
            // A null request throws, so a TransferRequested event never reaches subscribers
            // without its request.
            Request = request ?? throw new ArgumentNullException(nameof(request));
        }

        /// <summary>
        /// Transfer request
        /// </summary>
        public KindleTransferRequest Request { get; }

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish(KindleTransferRequest request) => EventsHub.Publish(new TransferRequested(request));
    }

    /// <summary>
    /// Event is published after finishing transfer request
    /// On success returns request id otherwise returns an error
    /// </summary>
    public class TransferFinished
    {
        private TransferFinished(Option<Guid, KindleTransferError> result)
        {
            // Option is a struct, so there is nothing to null-check; the result holds either the
            // request id or the transfer error.
            Result = result;
        }

        /// <summary>
        /// Operation result with error or request id
        /// </summary>
        public Option<Guid, KindleTransferError> Result { get; }

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish(Option<Guid, KindleTransferError> result) => EventsHub.Publish(new TransferFinished(result));
    }

    /// <summary>
    /// Event is published after finishing synchronization request
    /// </summary>
    public class SyncFinished
    {
        private SyncFinished(Option<Guid, KindleSynchronizationError> result)
        {
            // Holds either the request id of the finished sync or the error it ended with, as with
            // TransferFinished.
            Result = result;
        }

        /// <summary>
        /// Operation result with error or request id
        /// </summary>
        public Option<Guid, KindleSynchronizationError> Result { get; }

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish(Option<Guid, KindleSynchronizationError> result) => EventsHub.Publish(new SyncFinished(result));
    }

    /// <summary>
    /// Device license update error
    /// </summary>
    public class LicenseUpdateError
    {
        private LicenseUpdateError(long remoteId, string publicationTitle)
        {
            // License errors carry the same remote id and title pair as copy errors, so one
            // handler shape can report both.
            RemoteId = remoteId;
            PublicationTitle = publicationTitle ?? throw new ArgumentNullException(nameof(publicationTitle));
        }

        /// <summary>
        /// Publication remote id
        /// </summary>
        public long RemoteId { get; }

        /// <summary>
        /// Publication title
        /// </summary>
        public string PublicationTitle { get; }

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish(long remoteId, string publicationTitle) => EventsHub.Publish(new LicenseUpdateError(remoteId, publicationTitle));
    }

    /// <summary>
    /// Wrong password error
    /// </summary>
    public class WrongPasswordError
    {
        /// <summary>
        /// Private constructor together with Instance: the event carries no details, so every
        /// wrong-password report is the same object.
        /// </summary>
        private WrongPasswordError()
        {
        }

        /// <summary>
        /// Shared instance reused for every wrong-password publish.
        /// </summary>
        private static readonly WrongPasswordError Instance = new();

        /// <summary>
        /// Publish event
        /// </summary>
        public static void Publish() => EventsHub.Publish(Instance);
    }
}
