/*
 * Keeps one transfer record for each remote publication id, along with its last transfer date, in
 * a Realm database. UpdateLastTransferDate updates the record for that remote id if one exists,
 * and creates and adds a new one otherwise. Clear removes every record in one write.
 */
using System;
using System.Linq;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications.Model;
using Optional;
using Optional.Collections;
using Realms;

namespace Ralmetra.Kindle.Db.Publications
{
    internal class KindlePublicationTransferRepository : KindleRealmRepository,
        IKindlePublicationTransferRepository
    {
        public KindlePublicationTransferRepository(Realm realm) : base(realm)
        {
        }

        public void Clear()
        {
            Write(() => Realm.RemoveAll<KindlePublicationTransfer>());
        }

        public IQueryable<IKindlePublicationTransfer> GetAllTransfers()
        {
            return Realm.All<KindlePublicationTransfer>();
        }

        /// <summary>
        /// An existing record is changed through its own UpdateLastTransferDate without a Write
        /// here. A missing record is created, and the add itself runs inside Write.
        /// </summary>
        public void UpdateLastTransferDate(long remoteId, DateTimeOffset lastTransferDate)
        {
            GetPublicationTransferByRemoteId(remoteId).Match(
                publicationTransfer => publicationTransfer.UpdateLastTransferDate(lastTransferDate),
                () => CreatePublicationTransfer(remoteId, lastTransferDate));
        }

        private Option<IKindlePublicationTransfer> GetPublicationTransferByRemoteId(long remoteId)
        {
            var publication = Realm.All<KindlePublicationTransfer>().Where(x => x.RemoteId == remoteId).FirstOrNone();
            return publication.Map(p => (IKindlePublicationTransfer) p);
        }

        private void CreatePublicationTransfer(long remoteId, DateTimeOffset lastTransferDate)
        {
            var publicationTransfer = new KindlePublicationTransfer
            {
                RemoteId = remoteId,
                LastTransferDate = lastTransferDate
            };

            // The false argument adds the object as new instead of updating an existing one.
            Write(() => Realm.Add(publicationTransfer, false));
        }
    }
}
