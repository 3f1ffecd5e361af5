/*
 * Stores the sort order for notes, quotes and bookmarks in the Note_Conf table. Each order is
 * cached in memory after its first read.
 */
using Ralmetra.Reader.Db.SearchExtension.UserItems;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Sql.Configuration
{
    internal class SqlUserItemSettings : ASqlSettingsDb, IUserItemSettings
    {
        /// <summary>
        /// Null until the matching getter or setter first runs; after that, the getter returns the
        /// cached order without querying.
        /// </summary>
        private UserItemSortOrder? noteSort;
        private UserItemSortOrder? quoteSort;
        private UserItemSortOrder? bookmarkSort;

        /// <summary>
        /// The format has no WHERE clause, so it sets the column on every row of Note_Conf. The {0}
        /// slot takes a column name such as note_sort.
        /// </summary>
        private const string UPDATE_QUERY_FORMAT = "UPDATE Note_Conf SET {0} = :val;";
        private const string SELECT_QUERY_FORMAT = "SELECT {0} FROM Note_Conf";

        public UserItemSortInfo NotesSort
        {
            get
            {
                if (!noteSort.HasValue)
                {
                    // The stored int is cast straight to the enum, so it must hold a defined
                    // UserItemSortOrder value.
                    noteSort = (UserItemSortOrder)getProperty<int>("note_sort");
                }
                return UserItemSortInfo.Get(noteSort.Value);
            }
            set
            {
                // The database is written before the cache, so if updateProperty throws, the
                // cached value stays unchanged.
                updateProperty<int>("note_sort", (int)value.SortOrder, false);
                noteSort = value.SortOrder;
            }
        }

        public UserItemSortInfo QuotesSort
        {
            get
            {
                if (!quoteSort.HasValue)
                {
                    quoteSort = (UserItemSortOrder)getProperty<int>("quote_sort");
                }
                return UserItemSortInfo.Get(quoteSort.Value);
            }
            set
            {
                updateProperty<int>("quote_sort", (int)value.SortOrder, false);
                quoteSort = value.SortOrder;
            }
        }

        public UserItemSortInfo BookmarksSort
        {
            get
            {
                if (!bookmarkSort.HasValue)
                {
                    bookmarkSort = (UserItemSortOrder)getProperty<int>("bookmark_sort");
                }
                return UserItemSortInfo.Get(bookmarkSort.Value);
            }
            set
            {
                updateProperty<int>("bookmark_sort", (int)value.SortOrder, false);
                bookmarkSort = value.SortOrder;
            }
        }

        protected override string UpdateQueryFormat
        {
            get { return UPDATE_QUERY_FORMAT; }
        }

        protected override string SelectQueryFormat
        {
            get { return SELECT_QUERY_FORMAT; }
        }
    }
}
