using System;
using System.Collections.Generic;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;

namespace Ralmetra.Mobile.Db.Publications
{
    /// <summary>
    /// Write side of the publication store.
    /// </summary>
    public interface IPublicationWriteRepository : IWriteRepository<IPublication>
    {
        void RestoreFromTrash(IPublication publication);
        /// <summary>
        /// notify false suppresses the trash change event, so a caller can raise one event after a
        /// batch.
        /// </summary>
        void MoveToTrash(IEnumerable<Guid> publicationIds, bool notify = true);
        void MarkAsTrashed(IEnumerable<IPublication> publicationToMark, bool isTrashed);
        /// <summary>
        /// A MarkAsRead overload takes an id and returns bool, presumably false when the id matches
        /// no publication.
        /// </summary>
        bool MarkAsRead(Guid publicationId);
        bool MarkAsRead(IPublication publication);
        bool MarkAsUnread(Guid publicationId);
        bool UpdateRating(Guid publicationId, int rating);
        void Clear();
        /// <summary>
        /// Clears only server-backed publications, keeping local-only ones, unlike Clear.
        /// </summary>
        void ClearRemote();
        IPublication CreatePublication(string title);
        IPublicationContent CreatePublicationContent(IPublication publication);
        void DeletePublication(IPublication publication);
        void DeletePublicationContent(IPublicationContent publicationContent);
        /// <summary>
        /// Deletes every content record of the publication but keeps the publication itself.
        /// </summary>
        void DeletePublicationContent(IPublication publication);
        void UpdateAudiobookProgress(Guid audiobookId, long position);
        void StorePublication(IPublication publication);
        void StorePublicationContent(IPublicationContent content);
        /// <summary>
        /// Keeps the mode chosen for a title not yet on the device, under its ebook and audiobook
        /// remote ids; a second choice for the same ids replaces the first.
        /// </summary>
        void StoreFormOfPresentation(PresentationMode mode, Option<long> ebookId, Option<long> audioId);
    }
}
