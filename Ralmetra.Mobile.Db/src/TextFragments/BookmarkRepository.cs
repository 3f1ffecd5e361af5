/*
 * Exposes bookmarks as the stored text fragments whose IsBookmark flag is set, filtering the base
 * repository's query over all fragments.
 */
using System.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Realms;
using Ralmetra.Core.Utils.Client.Log;

namespace Ralmetra.Mobile.Db.TextFragments
{
    internal class BookmarkRepository : TextFragmentsRepository, IBookmarkRepository
    {
        public BookmarkRepository(Realm realm, ILogService logService) : base(realm)
        {
        }

        /// <summary>
        /// The filter spans every publication and keeps fragments flagged as removed.
        /// </summary>
        public IQueryable<IBookmark> GetAllBookmarks()
        {
            return GetAllTextFragments().Where(x => x.IsBookmark);
        }
    }
}
