/*
 * The built-in top-rated shelf, loaded from default shelf row 1. A version belongs to it when it
 * has a user rating, and a document belongs when its latest version does. Adding or deleting
 * throws.
 */
using System;

using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.SearchExtension;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Reader.Db.Sql.UserItems.DefaultShelves
{
    internal class TopRatedShelf : AbstractDefaultShelf
    {
        protected internal TopRatedShelf()
            : base(1)
        {
        }
                
        public override bool addDocument(VersionInfo ver)
        {
            throw new Exception("Attempt to add document to top rated shelf");
        }

        public override bool delDocument(VersionInfo ver)
        {
            throw new Exception("Attempt to delete document from top rated read");
        }

        public override bool Contains(DocumentInfo di)
        {
            return Contains(di.LatestVersion);
        }

        public override bool Contains(VersionInfo vi)
        {
            return vi.UserRating != null;
        }

        /// <summary>
        /// The count filters on MinAccessCount = 1 with no MinUserRating. It can therefore differ
        /// from the versions that Contains accepts.
        /// </summary>
        public override int Count
        {
            get
            {
                SearchArgument arg = new SearchArgument
                {
                    MinAccessCount = 1,
                    Pattern = "*",
                    Order = ItemSortOrder.USER_RATING_DESC
                };
                return ItemSearch.TotalMatchingItems(arg);
            }
        }
    }
}
