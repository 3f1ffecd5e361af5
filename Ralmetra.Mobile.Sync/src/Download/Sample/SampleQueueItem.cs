/*
 * Takes a snapshot of the sample fields needed to queue its download and keeps a retry budget for
 * it. Equality and hashing use LocalId alone, so two items with the same LocalId count as the same
 * entry whatever their other fields hold.
 */
using System;

namespace Ralmetra.Mobile.Sync.Download.Sample
{
    public class SampleQueueItem
    {
        /// <summary>
        /// Values are read once here, so a later reassignment of the sample's properties does not
        /// show up in this item.
        /// </summary>
        public SampleQueueItem(Db.Samples.Models.ISample sample)
        {
            LocalId = sample.LocalId;
            RemoteId = sample.RemoteId;
            RemoteUrl = sample.RemoteUrl;
            ContentType = sample.ContentType;
            _retryCount = 2;
        }

        public Guid LocalId { get; }

        public long RemoteId { get; }

        public string RemoteUrl { get; }

        public Common.Data.ContentType ContentType { get; }

        /// <summary>
        /// Reaches -1 on the third OnError call, which is when CanRetry first becomes false.
        /// </summary>
        private int _retryCount;

        public void OnError()
        {
            _retryCount--;
        }

        public bool CanRetry => _retryCount >= 0;

        public bool IsEbook => ContentType == Common.Data.ContentType.Ebook;

        #region ----- Equality -----

        protected bool Equals(SampleQueueItem other)
        {
            return LocalId.Equals(other.LocalId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so a derived item never equals a base one.
            if (obj.GetType() != GetType()) return false;
            return Equals((SampleQueueItem)obj);
        }

        public override int GetHashCode()
        {
            return LocalId.GetHashCode();
        }

        public static bool operator ==(SampleQueueItem x, SampleQueueItem y)
        {
            // Nulls are handled by static object.Equals before the override is reached.
            return Equals(x, y);
        }

        public static bool operator !=(SampleQueueItem x, SampleQueueItem y)
        {
            return !(x == y);
        }

        #endregion

        #region ----- To string -----

        public override string ToString()
        {
            return $"{nameof(LocalId)}: {LocalId}, {nameof(RemoteId)}: {RemoteId}, {nameof(ContentType)}: {ContentType}";
        }

        #endregion
    }
}
