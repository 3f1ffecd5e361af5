/*
 * Holds three small data carriers used when storing or syncing publications. PublicationToStore
 * pairs a new local publication with its sync list item and optional remote ids of a linked ebook
 * or audiobook. PublicationToUpdate pairs an existing local id with fresh sync data. Synchrobook
 * takes the remote ids and versions of an ebook and an audiobook and compares by those four
 * numbers.
 */
using System;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;
using static Optional.Option;


namespace Ralmetra.Mobile.Db.Publications
{
    public class PublicationToStore
    {
        /// <summary>
        /// Used when the item has no linked counterpart: both remote links start as None.
        /// </summary>
        public PublicationToStore(IPublication publication, AbstractListItem syncItem)
            : this(publication, syncItem, None<long>(), None<long>())
        {
        }

        public PublicationToStore(IPublication publication, AbstractListItem syncItem, Option<long> remoteLinkedEbook, Option<long> remoteLinkedAudiobook)
        {
            Publication = publication ?? throw new ArgumentNullException(nameof(publication));
            SyncItem = syncItem ?? throw new ArgumentNullException(nameof(syncItem));
            RemoteLinkedEbook = remoteLinkedEbook;
            RemoteLinkedAudiobook = remoteLinkedAudiobook;
        }

        public IPublication Publication { get; }

        public AbstractListItem SyncItem { get; }

        public Option<long> RemoteLinkedEbook { get; }

        public Option<long> RemoteLinkedAudiobook { get; }

        /// <summary>
        /// True only for an audio publication whose linked ebook id is present; an ebook
        /// publication with a linked-ebook id still gives false.
        /// </summary>
        public bool HasLinkedEbook =>
            Publication.IsAudio &&
            RemoteLinkedEbook.Map(_ => true).ValueOr(false);

        /// <summary>
        /// The mirror case: true only for an ebook publication that carries a linked audiobook id.
        /// </summary>
        public bool HasLinkedAudiobook => 
            Publication.IsEbook &&
            RemoteLinkedAudiobook.Map(_ => true).ValueOr(false);
    }

    public class PublicationToUpdate
    {
        public PublicationToUpdate(Guid localId, AbstractListItem syncData)
        {
            SyncData = syncData ?? throw new ArgumentNullException(nameof(syncData));
            LocalId = localId;
        }

        public AbstractListItem SyncData { get; }

        public Guid LocalId { get; }
    }

    /// <summary>
    /// Copies the four numbers once at construction, so later changes to the source ebook or
    /// audiobook do not alter an existing instance or its equality.
    /// </summary>
    public class Synchrobook
    {
        public Synchrobook(IEbook ebook, IAudiobook audiobook)
        {
            if (ebook == null)
            {
                throw new ArgumentNullException(nameof(ebook));
            }

            if (audiobook == null)
            {
                throw new ArgumentNullException(nameof(audiobook));
            }

            AudioRemoteId = audiobook.RemoteId;
            AudioVersion = audiobook.Version;
            EbookRemoteId = ebook.RemoteId;
            EbookVersion = ebook.Version;
        }


        public long AudioRemoteId { get; }

        public long AudioVersion { get; }

        public long EbookRemoteId { get; }

        public long EbookVersion { get; }


        /// <summary>
        /// Expects a non-null argument; the public overload and the operators filter nulls before
        /// calling it.
        /// </summary>
        protected bool Equals(Synchrobook other)
        {
            return AudioRemoteId == other.AudioRemoteId && AudioVersion == other.AudioVersion && EbookRemoteId == other.EbookRemoteId && EbookVersion == other.EbookVersion;
        }

        /// <summary>
        /// Equality needs the exact same runtime type, so a derived instance never equals a base
        /// instance even with identical numbers.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is null))
            {
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (obj.GetType() == GetType())
                {
                    return Equals((Synchrobook)obj);
                }
            }

            return false;
        }

        /// <summary>
        /// Folds the four values in a fixed order, multiplying by 397 before each XOR; unchecked
        /// lets the multiplication wrap instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = AudioRemoteId.GetHashCode();
                hashCode = (hashCode * HashFactor) ^ AudioVersion.GetHashCode();
                hashCode = (hashCode * HashFactor) ^ EbookRemoteId.GetHashCode();
                hashCode = (hashCode * HashFactor) ^ EbookVersion.GetHashCode();

                return hashCode;
            }
        }

        /// <summary>
        /// Calls the static object.Equals, so two nulls compare equal, one null compares unequal,
        /// and otherwise the override above decides.
        /// </summary>
        public static bool operator ==(Synchrobook x, Synchrobook y)
        {
            return Equals(x, y);
        }

        public static bool operator !=(Synchrobook x, Synchrobook y)
        {
            return !(x == y);
        }


        private const int HashFactor = 397;
    }
}
