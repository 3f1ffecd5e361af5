/*
 * Searches and counts the user's bookmarks, quotes and notes. Bookmarks and quotes share the
 * Text_Fragment table and differ by is_bookmark; notes live in the Note table. Search runs one
 * query per requested type, each with the same limit and offset, and joins the rows. With all
 * three types and Limit 10, up to 30 items can come back. Each query puts its type number in its
 * last column, and getItem uses that column to pick the class. Counting runs one query for notes
 * and one shared query for fragments, then adds the results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using Ralmetra.Reader.Db.SearchExtension;
using Ralmetra.Reader.Db.SearchExtension.UserItems;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Db.Sql.UserItems;

namespace Ralmetra.Reader.Db.Sql.SearchExtension
{
    internal class SqlUserItemSearch : IUserItemSearch
    {
        /// <summary>
        /// :type is selected as the final column for getItem. Document is joined so that book-title
        /// ordering can use d.name. {0} takes getCondition's " AND ..." fragment and {1} takes
        /// ORDER BY.
        /// </summary>
        private const string SQL_SEARCH_BOOKMARK = @"SELECT tf.id, tf.guid, tf.content, tf.version, tf.date_created, 
                     tf.last_sync_version, tf.name, tf.removed, tf.description, tf.text_start, 
                     tf.text_length, tf.is_bookmark, tf.id_version, tf.sync_to_face,
                     v.version_number, d.id, d.name, d.author, :type
              FROM Text_Fragment tf, Version v, Document d
              WHERE tf.id_version = v.id AND v.id_document = d.id AND tf.removed = 0
              {0}
              {1}
            ";

        /// <summary>
        /// Note is aliased tf so that LIKE_FORMAT and the tf.name ordering work unchanged for
        /// notes.
        /// </summary>
        private const string SQL_SEARCH_NOTE = @"SELECT id, guid, content, version, date_created, last_sync_version, name, removed ,:type 
              FROM Note tf
              WHERE removed = 0
              {0}
              {1}
            ";

        private const string SQL_COUNT_BOOKMARK = @"SELECT Count(tf.id)
              FROM Text_Fragment tf, Version v
              WHERE tf.id_version = v.id AND tf.removed = 0
              {0}
            ";

        private const string SQL_COUNT_NOTE = @"SELECT Count(id)
              FROM Note tf
              WHERE removed = 0
              {0}
            ";

        /// <summary>
        /// Limit and offset are formatted into the text as numbers, not bound.
        /// </summary>
        private const string QUERY_FORMAT = "{0} LIMIT {1} OFFSET {2}";

        private const string PARAM_PATTERN = ":pattern";

        /// <summary>
        /// One :pattern parameter serves both LIKE tests, so getCondition adds it only once.
        /// </summary>
        private const string LIKE_FORMAT = "(tf.name LIKE :pattern OR tf.content LIKE :pattern)";

        /// <summary>
        /// search in user-places items
        /// </summary>
        public List<IUserItem> search(UserItemSearchArgument arg)
        {
            // Every query has run and its reader is open before the first row is read. Readers are
            // then drained and disposed one after another.
            List<IDataReader> readers = getReader(arg);

            List<IUserItem> llUserItems = new List<IUserItem>();

            foreach (IDataReader reader in readers)
            {
                using (reader)
                {
                    while (reader.Read())
                    {
                        llUserItems.Add(getItem(reader));
                    }
                }
            }
            return llUserItems;
        }

        /// <summary>
        /// Args == search match + matching types 
        /// </summary>
        public int totalMatchingItems(UserItemSearchArgument arg)
        {
            // These are commands, not readers; each one returns a single COUNT value.
            List<IDbCommand> readers = getCountReaders(arg);
            int count = 0;
            foreach (IDbCommand reader in readers)
            {
                count += SqlDatabase.getValue<int>(reader.ExecuteScalar());
            }

            return count;
        }

        /// <summary>
        /// Get user item from datareader 
        /// </summary>
        private static IUserItem getItem(IDataReader reader)
        {
            // The last column is always the :type value bound by getReader. A value outside the
            // three known types throws.
            UserItemType type = (UserItemType)SqlDatabase.getValue<int>(reader[reader.FieldCount - 1]);

            switch (type)
            {
                case UserItemType.BOOKMARK:
                    return new SqlBookmarkInfo(reader);

                case UserItemType.QUOTE:
                    return new SqlQuoteInfo(reader);

                case UserItemType.NOTE:
                    return new SqlNoteInfo(reader);

                default:
                    throw new Exception("unknown user item type " + type);
            }
        }

        /// <summary>
        /// Returns user-place readers based on type
        /// </summary>
        private List<IDataReader> getReader(UserItemSearchArgument arg)
        {
            // This ORDER BY is built for the whole requested type mask and is used by the bookmark
            // and quote queries. Notes build their own below.
            string sOrderBy = getOrderByStatement(arg.Sort, arg.Type);
            List<IDataReader> lReader = new List<IDataReader>();

            //have bookmarks
            if ((arg.Type & UserItemType.BOOKMARK) != 0)
            {
                IDbCommand comms = SqlDocDb.Instance.getCommand();
                // The condition is built per command, because getCondition adds :pattern to the
                // command it is given.
                string sCondition = getCondition(arg, comms, UserItemType.BOOKMARK);
                string sTmp = string.Format(SQL_SEARCH_BOOKMARK, sCondition, sOrderBy);
                comms.CommandText = string.Format(QUERY_FORMAT, sTmp, arg.Limit, arg.Offset);
                comms.Parameters.Add(SqlDocDb.Instance.getParameter(":type", (int)UserItemType.BOOKMARK));

                lReader.Add(comms.ExecuteReader());
            }

            //have quotes
            if ((arg.Type & UserItemType.QUOTE) != 0)
            {
                IDbCommand comms = SqlDocDb.Instance.getCommand();
                string sCondition = getCondition(arg, comms, UserItemType.QUOTE);
                // Quotes reuse the bookmark template; getCondition with QUOTE adds is_bookmark =
                // 0.
                string sTmp = string.Format(SQL_SEARCH_BOOKMARK, sCondition, sOrderBy);
                comms.CommandText = string.Format(QUERY_FORMAT, sTmp, arg.Limit, arg.Offset);
                comms.Parameters.Add(SqlDocDb.Instance.getParameter(":type", (int)UserItemType.QUOTE));
                lReader.Add(comms.ExecuteReader());
            }

            //have notes
            if ((arg.Type & UserItemType.NOTE) != 0)
            {
                IDbCommand comms = SqlDocDb.Instance.getCommand();
                string sCondition = getCondition(arg, comms, UserItemType.NOTE);
                // Book-title flags are cleared for notes, because the Note query has no Document
                // join and getOrderByStatement throws on them for NOTE.
                string sTmp = string.Format(SQL_SEARCH_NOTE, sCondition, getOrderByStatement(arg.Sort & ~(UserItemSortOrder.BOOK_TITLE_ASC | UserItemSortOrder.BOOK_TITLE_DESC), UserItemType.NOTE));
                comms.CommandText = string.Format(QUERY_FORMAT, sTmp, arg.Limit, arg.Offset);
                comms.Parameters.Add(SqlDocDb.Instance.getParameter(":type", (int)UserItemType.NOTE));

                lReader.Add(comms.ExecuteReader());
            }

            return lReader;

        }

        /// <summary>
        /// get count readers based on args
        /// </summary>
        private List<IDbCommand> getCountReaders(UserItemSearchArgument arg)
        {
            List<IDbCommand> lReader = new List<IDbCommand>();

            if ((arg.Type & UserItemType.NOTE) != 0)
            {
                IDbCommand comms = SqlDocDb.Instance.getCommand();
                string sCondition = getCondition(arg, comms, UserItemType.NOTE);
                comms.CommandText = string.Format(SQL_COUNT_NOTE, sCondition);
                lReader.Add(comms);
            }

            if ((arg.Type & UserItemType.BOOKMARK) != 0 ||
                        (arg.Type & UserItemType.QUOTE) != 0)
            {
                IDbCommand comms = SqlDocDb.Instance.getCommand();
                // Only the fragment types that were requested are passed on. With both, no
                // is_bookmark filter is added; with one, the count is narrowed to it. Example:
                // BOOKMARK|NOTE counts notes plus fragments with is_bookmark = 1.
                string sCondition = getCondition(arg, comms, (UserItemType.BOOKMARK | UserItemType.QUOTE) & arg.Type);
                comms.CommandText = string.Format(SQL_COUNT_BOOKMARK, sCondition);
                lReader.Add(comms);
            }
            return lReader;

        }

        /// <summary>
        /// build order by statement for query
        /// </summary>
        private string getOrderByStatement(UserItemSortOrder so, UserItemType type)
        {
            // NONE adds no sort. An opposing ASC/DESC pair in the same field throws, and
            // book-title sorting throws when the type is exactly NOTE.
            if (so == UserItemSortOrder.NONE)
            {
                return string.Empty;
            }

            if ((so & UserItemSortOrder.NAME_DESC) != 0 && (so & UserItemSortOrder.NAME_ASC) != 0)
            {
                throw new Exception("specified both sort by name asc and desc");
            }

            if ((so & UserItemSortOrder.BOOK_TITLE_DESC) != 0 && (so & UserItemSortOrder.BOOK_TITLE_ASC) != 0)
            {
                throw new Exception("specified both sort by book title asc and desc");
            }

            if ((so & UserItemSortOrder.DATE_CREATED_DESC) != 0 && (so & UserItemSortOrder.DATE_CREATED_ASC) != 0)
            {
                throw new Exception("specified both sort by date asc and desc");
            }

            if (type == UserItemType.NOTE)
            {
                if ((so & UserItemSortOrder.BOOK_TITLE_DESC) != 0 || (so & UserItemSortOrder.BOOK_TITLE_ASC) != 0)
                {
                    throw new Exception("specified sort by book for notes");
                }
            }

            // Clauses always come in the order name, date created, book title, whatever order the
            // flags were set in. Each clause ends in a comma, and the last comma is trimmed.
            // Example: NAME_ASC|DATE_CREATED_DESC gives "ORDER BY tf.name ASC, date_created DESC".
            StringBuilder byStatement = new StringBuilder("ORDER BY");

            if ((so & UserItemSortOrder.NAME_DESC) != 0)
            {
                byStatement.Append(" tf.name DESC,");
            }//if
            else if ((so & UserItemSortOrder.NAME_ASC) != 0)
            {
                byStatement.Append(" tf.name ASC,");
            }//else if

            if ((so & UserItemSortOrder.DATE_CREATED_DESC) != 0)
            {
                byStatement.Append(" date_created DESC,");
            }//if
            else if ((so & UserItemSortOrder.DATE_CREATED_ASC) != 0)
            {
                byStatement.Append(" date_created ASC,");
            }//else if

            if (type != UserItemType.NOTE)
            {
                if ((so & UserItemSortOrder.BOOK_TITLE_DESC) != 0)
                {
                    byStatement.Append(" d.name DESC,");
                }
                else if ((so & UserItemSortOrder.BOOK_TITLE_ASC) != 0)
                {
                    byStatement.Append(" d.name ASC,");
                }
            }

            // No trailing comma means no clause was added. An empty string is then returned
            // instead of a bare "ORDER BY".
            if (byStatement[byStatement.Length - 1] == ',')
            {
                byStatement.Remove(byStatement.Length - 1, 1);
                return byStatement.ToString();
            }

            return "";
        }

        /// <summary>
        /// Args === pattern + matching args
        /// </summary>
        private string getCondition(UserItemSearchArgument arg, IDbCommand comm, UserItemType type)
        {
            // A null, empty or "*" pattern adds no text filter. Otherwise PREFIX puts % before the
            // pattern and SUFFIX puts % after it.
            StringBuilder likeArg = new StringBuilder();

            //pattern handling
            if (!string.IsNullOrEmpty(arg.Pattern) && (arg.Pattern != "*"))
            {
                if ((arg.Match & SearchMatch.PREFIX) != 0)
                {
                    likeArg.Append('%');
                }

                likeArg.Append(arg.Pattern);

                if ((arg.Match & SearchMatch.SUFFIX) != 0)
                {
                    likeArg.Append('%');
                }
            }

            StringBuilder condition = new StringBuilder();

            if (likeArg.Length > 0)
            {
                condition.Append(LIKE_FORMAT);
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_PATTERN, likeArg.ToString()));
            }

            if (type != UserItemType.NOTE)
            {
                if (arg.VersionFilter != null)
                {
                    // The version id goes into the text as a number. AND is written only when a
                    // pattern condition is already present.
                    condition.AppendFormat(" {1} id_version = {0}", arg.VersionFilter.Id, condition.Length > 0 ? "AND" : "");
                }
                //booleans
                bool bHaveBookmark = (type & UserItemType.BOOKMARK) != 0;
                bool bHaveQuote = (type & UserItemType.QUOTE) != 0;
                //both  bookmarks & quotes have to selected
                if (!(bHaveBookmark && bHaveQuote))
                {
                    // is_bookmark is tested only when exactly one of BOOKMARK and QUOTE is in the
                    // type: 1 for bookmarks, 0 for quotes.
                    condition.AppendFormat(" {1} is_bookmark = {0}", bHaveBookmark ? "1" : "0", condition.Length > 0 ? "AND" : "");
                }
            }

            if (condition.Length > 0)
            {
                // The leading AND joins onto the templates' WHERE ... removed = 0. With no
                // conditions an empty string is returned.
                return " AND " + condition.ToString();
            }

            return condition.ToString();
        }
    }
}
