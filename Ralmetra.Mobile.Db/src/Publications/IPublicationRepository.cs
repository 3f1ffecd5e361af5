/*
 * Main read contract for publications, combining the id lookups of IBasePublicationRepository with
 * the generic IReadRepository. It returns shelf, downloaded, remote, trashed and full sets, plus
 * the publications whose meta, rating or trash state are picked out for syncing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;
using Ralmetra.Mobile.Db.Publications.Stats;

namespace Ralmetra.Mobile.Db.Publications
{
    public interface IPublicationRepository : IBasePublicationRepository, IReadRepository<IPublication>
    {
        IEnumerable<IPublication> GetAllShelvePublications();
        IEnumerable<IPublication> GetAllDownloadedAndAccessedPublications();
        /// <summary>
        /// These two return IQueryable rather than IEnumerable, so callers can compose further
        /// query operators on them before enumerating.
        /// </summary>
        IQueryable<IPublication> GetAllRemotePublications();
        IQueryable<IPublication> GetAllPublications();
        IEnumerable<IPublication> GetTrashChangedSince(Option<DateTimeOffset> lastTrashSync);
        IEnumerable<IPublication> GetMetaToSync(Option<Guid> localId);
        IEnumerable<IPublication> GetRatingsToSync(Option<Guid> localId);
        IEnumerable<IPublication> GetTrashedPublications();
        /// <summary>
        /// Matches content by raw hash bytes; several contents can share one hash, so a sequence
        /// comes back.
        /// </summary>
        IEnumerable<IPublicationContent> GetPublicationContentsByHash(byte[] hash);
        /// <summary>
        /// Takes an ebook's local id and returns an Option, none when no audiobook is found.
        /// </summary>
        Option<IAudiobook> FindLectorForEbook(Guid localId);
        bool AreThereAnyPublications();
        bool HasAnyLocal();
    }
}
