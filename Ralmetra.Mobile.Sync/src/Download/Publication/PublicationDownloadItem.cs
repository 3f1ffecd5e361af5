/*
 * Describes one publication file for the download manager: its local and remote ids, source URL,
 * target file name, a retry budget and a priority. Equality and hashing use LocalId alone, and
 * Clone goes through the copy constructor so the retry budget carries over.
 */
using System;
using Daltevan.DownloadManager;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Sync.Download.Publication
{
    public class PublicationDownloadItem : DownloadItem, IPriorityDownloadItem<int>
    {
        /// <summary>
        /// Sets only the two ids and leaves UrlInfo and DestinationFileName unset. Because equality
        /// reads LocalId alone, such an item still matches a full item for the same publication.
        /// </summary>
        public PublicationDownloadItem(Guid localId, long remoteId) : base(localId)
        {
            RemoteId = remoteId;
        }

        public PublicationDownloadItem(IPublication publication, string fileName, UrlContentRef urlInfo) : base(publication.LocalId)
        {
            UrlInfo = urlInfo;
            DestinationFileName = fileName;
            RemoteId = publication.RemoteId;
        }

        /// <summary>
        /// Copies the retry budget with the ids and URL info, but Priority is not copied, so a
        /// clone starts at priority 0.
        /// </summary>
        protected PublicationDownloadItem(PublicationDownloadItem downloadItem) : base(downloadItem.LocalId)
        {
            UrlInfo = downloadItem.UrlInfo;
            DestinationFileName = downloadItem.DestinationFileName;
            RetryCount = downloadItem.RetryCount;
            RemoteId = downloadItem.RemoteId;
        }

        public UrlContentRef UrlInfo { get; }

        /// <summary>
        /// A new Uri is built on each read, and the constructor used needs an absolute URL string.
        /// </summary>
        public override Uri SourceUri => new Uri(UrlInfo.Url);

        /// <summary>
        /// OnError counts this down from 2. CanRetry holds at 2, 1 and 0, so it first turns false
        /// after the third OnError call.
        /// </summary>
        public int RetryCount { get; private set; } = 2;

        public bool CanRetry => RetryCount >= 0;

        public long RemoteId { get; }

        public int Priority { get; private set; }

        public void OnError()
        {
            RetryCount -= 1;
        }

        public void UpdatePriority(int priority)
        {
            Priority = priority;
        }

        public override string DestinationFileName { get; }

        public override object Clone() => new PublicationDownloadItem(this);

        #region ----- Equality -----

        protected bool Equals(PublicationDownloadItem other)
        {
            return LocalId.Equals(other.LocalId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // This needs an exact runtime type match, so a subclass instance never equals a base
            // instance, even with the same LocalId.
            if (obj.GetType() != GetType()) return false;
            return Equals((PublicationDownloadItem)obj);
        }

        public override int GetHashCode()
        {
            return LocalId.GetHashCode();
        }

        public static bool operator ==(PublicationDownloadItem x, PublicationDownloadItem y)
        {
            // Static object.Equals gives true for two nulls and false for one; otherwise it calls
            // the override above.
            return Equals(x, y);
        }

        public static bool operator !=(PublicationDownloadItem x, PublicationDownloadItem y)
        {
            return !(x == y);
        }

        #endregion

        #region ----- To string -----

        public override string ToString()
        {
            return $"{nameof(LocalId)}: {LocalId}, {nameof(DestinationFileName)}: {DestinationFileName}," +
                   $"{nameof(RemoteId)}: {RemoteId}, {nameof(SourceUri)}: {SourceUri}";
        }

        #endregion
    }
}
