/*
 * Declares the write contract for text fragments. Bookmarks and quotes are added, replaced or
 * marked removed against a publication, on top of the generic write repository and the Realm
 * repository contract.
 */
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using System;
using System.Collections.Generic;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Optional;

namespace Ralmetra.Mobile.Db.TextFragments
{
    public interface ITextFragmentWriteRepository : IWriteRepository<ITextFragment>, IRealmRepository
    {
        void AddBookmark(IPublication publication, long textStart, string uniqueName);
        void MarkBookmarksAsRemoved(IEnumerable<IBookmark> bookmarks);
        /// <summary>
        /// Returns an Option, so callers must handle the case where no local id comes back.
        /// </summary>
        Option<Guid> AddQuote(IPublication publication, long position, string text, string color);
        void ReplaceQuote(IPublication publication, Guid localId, long position, string text, string color);
        void MarkAsRemoved(Guid textFragmentLocalId);
    }
}
