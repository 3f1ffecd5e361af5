/*
 * Builds and runs the SQLite queries that list book shelves and the versions placed on one shelf,
 * with counts of each. Shelf listing formats a name filter, sort clause and paging numbers into
 * fixed templates. Shelf content sends the top-rated and recently-downloaded shelves to ItemSearch
 * instead of the shelf link table. Other shelves get a Version/Document/BookShelf_Version join
 * built from SqlSearch helpers. Every path takes a new command from SqlDocDb, sets its text and
 * parameters, and then executes the command returned by SqlSearch.getCachedCommand.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using Ralmetra.Reader.Db.Sql.UserItems;
using Ralmetra.Reader.Db.Sql.Documents;
using Ralmetra.Reader.Db.SearchExtension;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Sql.SearchExtension
{
    internal class SqlShelfSearch : IShelfSearch
    {
        /// <summary>
        /// Appended after the select list that SqlSearch.getSelectedFields writes. The leading
        /// newline keeps FROM apart from the last column.
        /// </summary>
        private const string QUERY_FORMAT_ALL = @"
                  FROM Version v
                  JOIN Document d ON d.id = v.id_document
                  JOIN BookShelf_Version bv ON v.id = bv.id_version";

        private const string QUERY_FORMAT_COUNT = @"SELECT COUNT(v.id)
                  FROM Version v
                  JOIN Document d ON d.id = v.id_document
                  JOIN BookShelf_Version bv ON bv.id_version = v.id
                  ";

        /// <summary>
        /// The placeholders are filled in order: the name filter, ORDER BY, the limit and the
        /// offset. Limit and offset go into the text as numbers, so Limit 20 and Offset 40 give
        /// "LIMIT 20 OFFSET 40".
        /// </summary>
        private const string QUERY_FORMAT_SHELVES = @"SELECT *
                  FROM BookShelf
                  WHERE removed = 0
                  {0}
                  {1}
                  LIMIT {2} OFFSET {3};";

        /// <summary>
        /// Takes only the name filter; ordering and paging do not change a count.
        /// </summary>
        private const string QUERY_FORMAT_SHELVES_COUNT = @"SELECT Count(id)
                  FROM BookShelf
                  WHERE removed = 0
                  {0}";

        private const string PARAM_SHELF = ":shelf";
        private const string PARAM_SHELF_NAME = ":shelfPattern";

        /// <summary>
        /// Starts with AND because both shelf templates already open their WHERE with removed = 0.
        /// It binds to PARAM_SHELF_NAME.
        /// </summary>
        private const string LIKE_SHELF_STATEMENT = @"AND name LIKE :shelfPattern";

        /// <summary>
        /// Search book shelves that are not removed
        /// </summary>
        /// <param name="arg">Arguments for search criteria</param>
        /// <returns>List of shelves</returns>
        public List<IBookShelf> BookShelves(ShelfSearchArgument arg)
        {
            // The same command must go to getLikeStatement, because the :shelfPattern parameter is
            // added to it there.
            IDbCommand comm = SqlDocDb.Instance.getCommand();

            //build search query
            string orderBy = getOrderByStatement(arg.Order);
            string like = getLikeStatement(comm, arg.Pattern, arg.Match);

            // Both fragments may be empty: a "*" pattern and no shelf-order flag give a query with
            // only the removed filter and paging.
            comm.CommandText = string.Format(QUERY_FORMAT_SHELVES, like, orderBy, arg.Limit, arg.Offset);
            // Text and parameters are already set here, so the cached command carries them.
            comm = SqlSearch.getCachedCommand(comm);

            //shelves
            return SqlBookShelfMapping.getList(comm);
        }

        /// <summary>
        /// Retuns available shelves count 
        /// </summary>
        /// <param name="arg">Arguments for search criteria</param>
        /// <returns>Available Shelves count</returns>
        public int TotalMatchingShelves(ShelfSearchArgument arg)
        {
            IDbCommand comm = SqlDocDb.Instance.getCommand();

            //build search query
            string like = getLikeStatement(comm, arg.Pattern, arg.Match);

            comm.CommandText = string.Format(QUERY_FORMAT_SHELVES_COUNT, like);
            comm = SqlSearch.getCachedCommand(comm);

            // The COUNT scalar is converted through SqlDatabase.getValue to an int.
            return SqlDatabase.getValue<int>(comm.ExecuteScalar());
        }

        /// <summary>
        /// Retrives shelf specific content, content type depends on ShelfSearchArgument.(<see cref="ShelfSearchArgument"/>)
        /// </summary>
        /// <param name="arg">Shelf search specific argument.</param>
        /// <returns>Version info collecction</returns>
        internal static List<VersionInfo> BookShelfContent(ShelfSearchArgument arg)
        {
            //Optimisation
            if (arg.BookShelfId == UserItemFactory.Bookshelves.TopRated.Id)
            {
                // Top rated does not read BookShelf_Version. It lists every item by user rating
                // descending, and always forces MinUserRating to 0.
                return ItemSearch.FindAll(new SearchArgument(arg)
                {
                    Order = ItemSortOrder.USER_RATING_DESC,
                    MinUserRating = 0
                });
            }//if
            else if (arg.BookShelfId == UserItemFactory.Bookshelves.RecentlyDownloaded.Id)
            {
                // Recently downloaded also skips the link table. It lists items by download date
                // descending, without platform extensions or manuals.
                return ItemSearch.FindAll(new SearchArgument(arg)
                {
                    Order = ItemSortOrder.DATE_DOWNLOAD_DESC,
                    OmitPlatformExtension = true,
                    OmitManuals = true
                });
            }//else if

            IDbCommand comm = SqlDocDb.Instance.getCommand();

            // getSelectedFields appends the column list that matches arg.DetailsLevel after this
            // keyword.
            StringBuilder query = new StringBuilder("SELECT");

            SqlSearch.getSelectedFields(query, arg.DetailsLevel);

            //where main part
            query.Append(QUERY_FORMAT_ALL);

            // The last argument is true only for the Trash shelf. When getCondition reports 0, the
            // shelf test is appended with no leading AND; otherwise it is joined with AND.
            if (SqlSearch.getCondition(query, arg,
                    comm, null, (arg.BookShelfId == UserItemFactory.Bookshelves.Trash.Id)) == 0)
            {
                query.AppendFormat(" {0} {1} {2} ", "bv.id_shelf", "=", PARAM_SHELF);
            }//if
            else
            {
                query.AppendFormat("AND {0} {1} {2} ", "bv.id_shelf", "=", PARAM_SHELF);
            }//else

            // This is SqlSearch's pattern filter, not this class's private shelf-name filter.
            SqlSearch.getLikeStatement(query, arg.Pattern, arg.Match, comm);

            SqlSearch.getOrderByStatement(query, arg.Order);

            // Unlike the shelf list, limit and offset here are bound as parameters.
            query.Append(" LIMIT :limit OFFSET :offset");

            comm.CommandText = query.ToString();

            // All three parameters must be added before getCachedCommand runs below.
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":offset", arg.Offset));
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":limit", arg.Limit));
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_SHELF, arg.BookShelfId));

            comm = SqlSearch.getCachedCommand(comm);

            return SqlVersionMapping.getList(comm, arg.DetailsLevel);
        }

        /// <summary>
        /// Returns total matching items in specified shelf
        /// </summary>
        /// <param name="arg">search criteria</param>
        /// <param name="type">document/version type</param>
        /// <returns>total matching items in specified shelf</returns>
        internal static int TotalMatchingItemsInShelf(ShelfSearchArgument arg, ItemType? type)
        {
            //Optimisation
            if (arg.BookShelfId == UserItemFactory.Bookshelves.TopRated.Id)
            {
                SearchArgument sa = new SearchArgument(arg);
                // Unlike BookShelfContent, a MinUserRating chosen by the caller is kept. It is set
                // to 0 only when left null.
                if (arg.MinUserRating == null)
                {
                    sa.MinUserRating = 0;
                }
                return ItemSearch.TotalMatchingItems(sa);
            }//if
            else if (arg.BookShelfId == UserItemFactory.Bookshelves.RecentlyDownloaded.Id)
            {
                SearchArgument sa = new SearchArgument(arg);
                sa.OmitPlatformExtension = true;
                sa.OmitManuals = true;
                return ItemSearch.TotalMatchingItems(sa);
            }//else if

            // This writes to the caller's argument object: IncludeCatalogueItems becomes true for
            // the Clipboard shelf and false for every other shelf reaching this line.
            arg.IncludeCatalogueItems = (arg.BookShelfId == UserItemFactory.Bookshelves.Clipboard.Id);

            IDbCommand comm = SqlDocDb.Instance.getCommand();

            StringBuilder query = new StringBuilder(QUERY_FORMAT_COUNT);

            // This builds the same shelf condition as BookShelfContent, but passes the item type
            // so the count can be narrowed.
            if (SqlSearch.getCondition(query, arg,
                comm, type, (arg.BookShelfId == UserItemFactory.Bookshelves.Trash.Id)) == 0)
            {
                query.AppendFormat(" {0} {1} {2} ", "bv.id_shelf", "=", PARAM_SHELF);
            }//if
            else
            {
                query.AppendFormat("AND {0} {1} {2} ", "bv.id_shelf", "=", PARAM_SHELF);
            }//else

            SqlSearch.getLikeStatement(query, arg.Pattern, arg.Match, comm);

            comm.CommandText = query.ToString();
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_SHELF, arg.BookShelfId));

            comm = SqlSearch.getCachedCommand(comm);

            return SqlDatabase.getValue<int>(comm.ExecuteScalar());
        }

        /// <summary>
        /// Both shelf-order flags together throw. DESC is tested first, and any other sort flags
        /// are ignored.
        /// </summary>
        private static string getOrderByStatement(ItemSortOrder sort)
        {
            if ((sort & ItemSortOrder.SHELF_ORDER_ASC) != 0 && (sort & ItemSortOrder.SHELF_ORDER_DESC) != 0)
            {
                throw new Exception("specified both sort by shelf order asc and desc");
            }

            // With neither shelf-order flag the result is empty and the query holds no ORDER BY.
            StringBuilder byStatement = new StringBuilder("ORDER BY");

            if ((sort & ItemSortOrder.SHELF_ORDER_DESC) != 0)
            {
                byStatement.Append(" shelf_order DESC");
            }//if
            else if ((sort & ItemSortOrder.SHELF_ORDER_ASC) != 0)
            {
                byStatement.Append(" shelf_order ASC");
            }//else if
            else
            {
                return string.Empty;
            }//else
            return byStatement.ToString();
        }

        /// <summary>
        /// Throws when EXACT is combined with PREFIX or SUFFIX. A pattern of exactly "*" adds no
        /// filter and no parameter. When the match value is EXACT alone, the pattern is bound as
        /// given. Otherwise PREFIX puts % before the pattern and SUFFIX puts % after it. For
        /// example, "Man" with PREFIX|SUFFIX binds "%Man%", and with neither flag it binds "Man"
        /// unchanged.
        /// </summary>
        private static string getLikeStatement(IDbCommand comm, string pattern, SearchMatch sm)
        {
            if ((sm & SearchMatch.EXACT) != 0)
            {
                if ((sm & SearchMatch.PREFIX) != 0 || (sm & SearchMatch.SUFFIX) != 0)
                {
                    throw new System.Exception("exact match cannot be combined with suffix or prefix");
                }
            }

            if (pattern == "*")
            {
                return string.Empty;
            }//if
            else if (sm == SearchMatch.EXACT)
            {
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_SHELF_NAME, pattern));
                return LIKE_SHELF_STATEMENT;
            }//else if
            else
            {
                StringBuilder like = new StringBuilder();

                if ((sm & SearchMatch.PREFIX) != 0)
                {
                    like.Append('%');
                }

                like.Append(pattern);

                if ((sm & SearchMatch.SUFFIX) != 0)
                {
                    like.Append('%');
                }

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_SHELF_NAME, like.ToString()));
                return LIKE_SHELF_STATEMENT;
            }//else
        }
    }
}
