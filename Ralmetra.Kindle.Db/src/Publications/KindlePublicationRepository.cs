/*
 * Stores and queries Kindle publications in a Realm database and filters them by trash state or
 * download state. Writes go through the inherited Write and Add helpers, and each bulk operation
 * runs its loop inside one Write call. The reads return Realm objects cast to IKindlePublication.
 * A publication can also be packed into a KindlePublicationToUpdate, and UpdateVersion later
 * applies it through the injected factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daltevan.DownloadManager.Enums;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Collections;
using Realms;

namespace Ralmetra.Kindle.Db.Publications
{
    internal class KindlePublicationRepository : KindleWriteRepository<IKindlePublication, KindlePublication>,
        IKindlePublicationRepository
    {
        /// <summary>
        /// Resolved once in the constructor and used only by UpdateVersion.
        /// </summary>
        private readonly IKindlePublicationFactory _kindlePublicationFactory;

        public KindlePublicationRepository(Realm realm, IContainer container) : base(realm)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _kindlePublicationFactory = container.Resolve<IKindlePublicationFactory>();
        }

        public IQueryable<IKindlePublication> GetAllPublications()
        {
            return Realm.All<KindlePublication>();
        }

        /// <summary>
        /// Returns the publications that are not trashed, newest FirstDownloadDate first.
        /// </summary>
        public IEnumerable<IKindlePublication> GetAllShelvePublications()
        {
            return Realm.All<KindlePublication>().Where(x => !x.IsTrashed).OrderByDescending(x => x.FirstDownloadDate);
        }

        public IEnumerable<IKindlePublication> GetAllPublicationsInTrash()
        {
            return Realm.All<KindlePublication>().Where(x => x.IsTrashed);
        }

        public IEnumerable<IKindlePublication> GetAllDownloadedPublications()
        {
            // ToList loads every publication when the call is made, and the IsDownloaded filter
            // then runs in memory. Publications added after the call are not in the result.
            return GetAllPublications().ToList().Where(x => x.IsDownloaded);
        }

        public IEnumerable<IKindlePublication> GetAllPublicationsToDownload()
        {
            return GetAllPublications().ToList().Where(x => !x.IsDownloaded);
        }

        /// <summary>
        /// Returns None when no publication has this localId, so callers never get null.
        /// </summary>
        public Option<IKindlePublication> GetPublicationById(Guid localId)
        {
            var publication = Realm.FindOrNone<KindlePublication>(localId);
            return publication.Map(p => (IKindlePublication) p);
        }

        /// <summary>
        /// Returns None when nothing matches, and the first match when several share the same
        /// remoteId.
        /// </summary>
        public Option<IKindlePublication> GetPublicationByRemoteId(long remoteId)
        {
            var publication = Realm.All<KindlePublication>().Where(x => x.RemoteId == remoteId).FirstOrNone();
            return publication.Map(p => (IKindlePublication) p);
        }

        /// <summary>
        /// Trashes every id in one Write, and ids with no stored publication are skipped without
        /// error.
        /// </summary>
        public void MoveToTrash(IEnumerable<Guid> publicationIds)
        {
            if (publicationIds == null)
            {
                throw new ArgumentNullException(nameof(publicationIds));
            }

            Write(() => publicationIds.ForEach(publicationId =>
            {
                var publicationOption = GetById(publicationId);
                publicationOption.MatchSome(publication => publication.UpdateIsTrashed(true));
            }));
        }

        /// <summary>
        /// Takes the publication object directly and does not check that it is still stored in the
        /// Realm.
        /// </summary>
        public void RestoreFromTrash(IKindlePublication publication)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            Write(() => publication.UpdateIsTrashed(false));
        }

        public void StorePublications(IEnumerable<IKindlePublication> publications)
        {
            if (publications == null)
            {
                throw new ArgumentNullException(nameof(publications));
            }

            // Cast is lazy, so an element that is not a KindlePublication throws
            // InvalidCastException only when Add enumerates it.
            Add(publications.Cast<KindlePublication>());
        }

        /// <summary>
        /// The factory changes each local publication inside one Write. The same objects come back
        /// in input order, and an empty input returns an empty list.
        /// </summary>
        public IEnumerable<IKindlePublication> UpdateVersion(IEnumerable<KindlePublicationToUpdate> publications)
        {
            if (publications == null)
            {
                throw new ArgumentNullException(nameof(publications));
            }

            var result = new List<IKindlePublication>();
            Write(() => publications.ForEach(publicationToUpdate =>
            {
                _kindlePublicationFactory.UpdateVersion(publicationToUpdate.LocalPublication,
                    publicationToUpdate.Document);
                result.Add(publicationToUpdate.LocalPublication);
            }));

            return result;
        }

        /// <summary>
        /// An unknown localId does nothing. IsDownloaded becomes true for every status except
        /// Downloading.
        /// </summary>
        public void SetDownloadProgress(Guid localId, uint progress, DownloadStatusEnum status)
        {
            GetById(localId).MatchSome(publication => Write(() =>
            {
                var stored = (KindlePublication) publication;
                stored.DownloadProgress = (int) progress;
                stored.IsDownloaded = status != DownloadStatusEnum.Downloading;
            }));
        }

        /// <summary>
        /// Throws InvalidOperationException when the id is unknown. Title is copied into Name and
        /// Author into Publisher. A missing IsLibraryUnlimited becomes false and a missing CoverUrl
        /// becomes null.
        /// </summary>
        public KindlePublicationToUpdate GetPublicationToUpdate(Guid localId)
        {
            var publication = GetPublicationById(localId)
                .ValueOr(() => throw new InvalidOperationException($"No publication {localId}"));
            var document = new UnlimitedDocumentListItem
            {
                Id = publication.RemoteId,
                Version = publication.Version,
                Name = publication.Title,
                Publisher = publication.Author,
                WordsCount = publication.WordsCount,
                IsUnlimited = publication.IsUnlimited,
                IsLibraryUnlimited = publication.IsLibraryUnlimited.ValueOr(false),
                CoverUrl = publication.CoverUrl.ValueOr((string) null)
            };
            return new KindlePublicationToUpdate(publication, document);
        }
    }
}
