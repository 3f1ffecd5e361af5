/*
 * The built-in downloaded shelf, loaded from default shelf row 2. It cannot be edited, and it
 * counts every stored item as a member.
 */
using System;

using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.SearchExtension;

namespace Ralmetra.Reader.Db.Sql.UserItems.DefaultShelves
{
    internal class DownloadedShelf : AbstractDefaultShelf
    {
        protected internal DownloadedShelf()
            : base(2)
        {
        }

        /// <summary>
        /// Membership cannot be changed by hand; adding or deleting always throws.
        /// </summary>
        public override bool addDocument(VersionInfo ver)
        {
            throw new Exception("Attempt to add document to downloaded shelf");
        }

        public override bool delDocument(VersionInfo ver)
        {
            throw new Exception("Attempt to delete document from downloaded read");
        }

        /// <summary>
        /// Method that returns true, coz we have all the items
        /// </summary>
        public override bool Contains(DocumentInfo di)
        {
            return true;
        }

        /// <summary>
        /// Methods that returns true, coz all vs are downloaded
        /// </summary>
        public override bool Contains(VersionInfo vi)
        {
            return true;
        }

        /// <summary>
        /// Counts all items, leaving out platform extensions and manuals, as SqlShelfSearch does
        /// for this shelf. The sort order does not change a count.
        /// </summary>
        public override int Count
        {
            get
            {
                SearchArgument sa = new SearchArgument
                {
                    Pattern = "*",
                    Order = ItemSortOrder.DATE_DOWNLOAD_DESC,
                    OmitPlatformExtension = true,
                    OmitManuals = true
                };
                return ItemSearch.TotalMatchingItems(sa);
            }
        }
    }
}
