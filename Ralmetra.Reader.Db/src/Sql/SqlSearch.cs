/*
 * Answers library searches over the Version and Document tables by assembling SQL text in a
 * StringBuilder, binding named parameters on a command from SqlDocDb and running it. The version
 * searches (FindAll, the typed finders and the counts) share one pipeline: a select list from
 * getSelectedFields or a count header, the FROM/JOIN tail, the WHERE clause from getCondition, the
 * text filter from getLikeStatement, then ORDER BY and LIMIT. Document-level queries go through
 * setDocumentQueryText and are sorted in memory by sortDocs. Most finished commands pass through
 * getCachedCommand, a static cache keyed by command text and shared under a lock, so the text and
 * every parameter must be set before that call. Shelf search arguments are handed to
 * SqlShelfSearch instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Ralmetra.Core.Utils.Concurrent;
using Ralmetra.Core.Comm;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.Sql.Documents;
using Ralmetra.Reader.Db.Sql.SearchExtension;
using Ralmetra.Reader.Db.SearchExtension;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Reader.Db.Sql
{
    /// <summary>
    /// Holds no instance state; the only shared state is the static command cache, so any two
    /// instances behave the same.
    /// </summary>
    class SqlSearch : IDbSearch
    {
        /// <summary>
        /// Placed first in the WHERE clause by getCondition unless trashed items are requested, so
        /// it never carries an AND prefix.
        /// </summary>
        internal const String EXLCUDE_TRASH_CONDITION = " v.is_trashed = 0 ";

        /// <summary>
        /// fixPattern puts this value in place of a null or empty pattern, and both
        /// getLikeStatement and setDocumentQueryText read it as "no text filter".
        /// </summary>
        internal const String STRING_WILDCARD = "*";
        internal const String PARAM_OFFSET = ":offset";
        internal const String PARAM_LIMIT = ":limit";

        /// <summary>
        /// Appended after ORDER BY in the version searches; the :limit and :offset values are bound
        /// afterwards from SearchArgument.Limit and Offset.
        /// </summary>
        internal const String LIMIT_STATEMENT = " LIMIT :limit OFFSET :offset";

        const String PARAM_TYPE = ":type";
        /// <summary>
        /// Counts joined version rows, so a document with three matching versions adds three to the
        /// total.
        /// </summary>
        const String QUERY_FORMAT_COUNT
            = "SELECT Count(v.id)\r\n" +
              "                  FROM Version v\r\n" +
              "                  JOIN Document d ON v.id_document = d.id";
        /// <summary>
        /// Tail placed after the select list that getSelectedFields writes; v and d are the aliases
        /// every condition and column name in this class relies on.
        /// </summary>
        const string QUERY_FORMAT_ALL
            = "\r\n" +
              "                  FROM Version v\r\n" +
              "                  JOIN Document d ON v.id_document = d.id";

        /// <summary>
        /// Selects documents of category :cat that have at least one version with size zero or more
        /// that is not trashed; setDocumentQueryText prefixes it with a column list or a count and
        /// may extend its WHERE with a name/author filter.
        /// </summary>
        const string QUERY_DOCUMENTS
            = "\r\n" +
                "                    FROM Document d\r\n" +
                "                    WHERE d.id_category = :cat\r\n" +
                "                    AND 0 < (SELECT Count(v.id)\r\n" +
                "                            FROM Version v\r\n" +
                "                            WHERE v.id_document = d.id\r\n" +
                "                                AND v.size >= 0\r\n" +
                "                                AND  v.is_trashed = 0 \r\n" +
                "                            )";

        /// <summary>
        /// Adds one column taken from the latest version by version_number descending; the numeric
        /// suffix gives each subquery its own alias so several can be used in one SELECT.
        /// </summary>
        const string QUERY_LATEST_VERSION_INFO =
            ",(SELECT v{0}.{1}\r\n" +
            "                FROM Version v{0} WHERE v{0}.id_document = d.id\r\n" +
            "                ORDER BY version_number DESC LIMIT 1) as {2}\r\n            ";

        /// <summary>
        /// {0} is a column, {1} an operator and {2} a parameter name or literal; this form serves
        /// every condition after the first, FIRST_CONDITION_FORMAT the first one.
        /// </summary>
        internal const String CONDITION_FORMAT = "AND {0} {1} {2} ";
        internal const String FIRST_CONDITION_FORMAT = " {0} {1} {2} ";

        /// <summary>
        /// Parameter names bound by getCondition; each block there runs once, so each name is added
        /// at most once per command.
        /// </summary>
        const string PARAM_ACCESS_COUNT = ":accessCount";

        const string PARAM_USER_RATING = ":userRating";

        const string PARAM_SIZE = ":size";

        const string PARAM_DOCUMENT = ":idDocument";

        const string PARAM_ACCESSED_AFTER = ":accessAfter";

        /// <summary>
        /// getCondition uses its length to cut it off again when no condition was added, so the
        /// text appended and the text removed must stay identical.
        /// </summary>
        const string WHERE_BEGIN = "\r\nWHERE ";

        /// <summary>
        /// Static and shared by all instances and threads; every access goes through the lock in
        /// getCachedCommand. Keys are full command texts, so queries differing only in parameter
        /// values share one entry, while text with inlined literals, such as the IncludeList
        /// filter, makes a new key.
        /// </summary>
        static LimitedSizeDictionary<String, IDbCommand> cacheCommands
            = new LimitedSizeDictionary<string, IDbCommand>(8);

        /// <summary>
        /// Zwraca zawartość cache'u komend, jeśli komenda już nie znajduje się w cache'u dodaje i zwraca ją.
        /// </summary>
        /// <param name="curr"></param>
        /// <returns></returns>
        internal static IDbCommand getCachedCommand(IDbCommand curr)
        {
            // On a hit the cached command is cloned, given the caller's text and parameters, and
            // returned in place of the caller's command; on a miss the caller's own command is
            // prepared and returned, and a separately prepared clone is stored for later hits.
            // Both paths cast to ThreadSafeCommand, so any other IDbCommand implementation throws
            // InvalidCastException here.
            lock (cacheCommands)
            {
                if (cacheCommands.ContainsKey(curr.CommandText))
                {
                    // Only the parameters already on curr are copied onto the clone, so callers
                    // must add them all before this call and then execute the returned object.
                    IDbCommand cmd = (IDbCommand) ((ThreadSafeCommand) cacheCommands[curr.CommandText]).Clone();
                    cmd.CommandText = curr.CommandText;
                    foreach (IDataParameter p in curr.Parameters)
                        cmd.Parameters.Add(p);
                    return cmd;
                }
                else
                {
                    curr.Prepare();
                    var clone = (IDbCommand) ((ThreadSafeCommand)curr).Clone();
                    clone.Prepare();
                    cacheCommands.Add(clone.CommandText, clone);
                    return curr;
                }
            }
        }

        /// <summary>
        /// Counts version rows matching arg, optionally limited to one category. The pattern is
        /// normalised first; fixPattern writes into arg, so the shelf branch and getLikeStatement
        /// both see the updated value.
        /// </summary>
        public int TotalMatchingItems(SearchArgument arg, ItemType? type)
        {
            fixPattern(arg);
            //test1: zapytanie do shelf table
            ShelfSearchArgument shelfArg = arg as ShelfSearchArgument;
            // Shelf arguments are counted by SqlShelfSearch and never reach the SQL below.
            if (shelfArg != null)
                return SqlShelfSearch.TotalMatchingItemsInShelf(shelfArg, type);
            IDbCommand comm = SqlDocDb.Instance.getCommand();
            StringBuilder sb = new StringBuilder(QUERY_FORMAT_COUNT);

            // includeTrash is false here, so trashed versions are excluded unless
            // arg.IncludeTrashedItems is set.
            getCondition(sb, arg, comm, type, false);

            getLikeStatement(sb, arg.Pattern, arg.Match, comm);

            comm.CommandText = sb.ToString();

            // Called only after CommandText and all parameters are final, because the cache keys
            // on the text and copies the parameters present at this point.
            comm = getCachedCommand(comm);

            // ExecuteScalar returns the single Count value, which getValue converts to Int32.
            return SqlDatabase.getValue<Int32>(comm.ExecuteScalar());

        }

        /// <summary>
        /// Counts application versions whose document id is zero or more; the finished command is
        /// executed directly, without going through the command cache.
        /// </summary>
        public int TotalAppsExcludingExtensions(SearchArgument arg)
        {
            fixPattern(arg);

            IDbCommand comm = SqlDocDb.Instance.getCommand();
            StringBuilder sb = new StringBuilder(QUERY_FORMAT_COUNT);

            getCondition(sb, arg, comm, ItemType.Application, false);
            // d.id >= 0 drops rows with negative document ids, the same rule getCondition applies
            // through v.id_document when OmitPlatformExtension is set.
            sb.AppendFormat(CONDITION_FORMAT, "d.id", ">=", 0);

            getLikeStatement(sb, arg.Pattern, arg.Match, comm);


            comm.CommandText = sb.ToString();

            return SqlDatabase.getValue<Int32>(comm.ExecuteScalar());
        }

        /// <summary>
        /// Lists documents of one category that have at least one non-trashed version of size zero
        /// or more, optionally filtered by a pattern contained in name or author. The SQL has no
        /// ORDER BY, so the order comes from sortDocs in memory.
        /// </summary>
        public List<DocumentInfo> FindByCategory(CategoryInfo cat, ItemSortOrder sort, String pattern)
        {
            IDbCommand comm = SqlDocDb.Instance.getCommand();
            StringBuilder sb = new StringBuilder();

            sb.Append(
                @"SELECT d.id, d.name, d.temp_file, d.update_state, d.update_policy,
                                        d.id_subscription, d.author, d.auto_update, d.id_category, d.content_type");
           
            bool includeExtraFields = false;
            // Only the paper category gets the extra aggregate columns, and includeExtraFields
            // tells SqlDocumentMapping to read them.
            if (cat.Id == CategoryInfo.Paper.Id)
            {
                includeExtraFields = true;
                // verCount counts versions by the same rules as QUERY_DOCUMENTS (size zero or
                // more, not trashed), so every listed paper has a count of at least one.
                sb.Append(@", (SELECT Count(id) FROM Version v 
                                         WHERE v.id_document = d.id 
                                           AND v.size >= 0
                                           AND  v.is_trashed = 0 )
                                    as verCount
                                ");
                // avg covers all versions of the document, trashed ones included, and a missing
                // rating counts as 0; ratings 4, null and 5 give (4 + 0 + 5) / 3 = 3.
                sb.Append(@",   (SELECT avg(coalesce(user_rating, 0)) 
                                     FROM Version v2 WHERE v2.id_document = d.id)
                                  as avg
                              ");
                // Aliases v3, v4 and v5 keep the three latest-version subqueries apart from each
                // other and from v and v2.
                sb.AppendFormat(QUERY_LATEST_VERSION_INFO, 3, "id", "latestId");
                sb.AppendFormat(QUERY_LATEST_VERSION_INFO, 4, "publish_date", "latestDate");
                sb.AppendFormat(QUERY_LATEST_VERSION_INFO, 5, "file_name", "latestIcon");
            }

            // Appends QUERY_DOCUMENTS, the optional pattern filter and the :cat parameter, then
            // sets CommandText, which must happen before the cache lookup below.
            setDocumentQueryText(comm, sb.ToString(), pattern, cat.Id);

            comm = getCachedCommand(comm);

            List<DocumentInfo> list = SqlDocumentMapping.getList(comm, includeExtraFields);
            
            sortDocs(list, sort);

            return list;
        }

        /// <summary>
        /// Counts the documents FindByCategory would list by passing a Count header instead of a
        /// column list to setDocumentQueryText.
        /// </summary>
        public int TotalMatchingDocuments(CategoryInfo cat, ItemSortOrder sort, String pattern)
        {
            IDbCommand comm = SqlDocDb.Instance.getCommand();

            String querySB = "SELECT Count(d.id)";

            setDocumentQueryText(comm, querySB, pattern, cat.Id);

            comm = getCachedCommand(comm);

            return SqlDatabase.getValue<Int32>(comm.ExecuteScalar());
        }

        /// <summary>
        /// Writes into the caller's argument, so after any search call a null or empty pattern
        /// reads back as the wildcard.
        /// </summary>
        void fixPattern(SearchArgument arg)
        {
            if (String.IsNullOrEmpty(arg.Pattern))
                arg.Pattern = STRING_WILDCARD;
        }

        /// <summary>
        /// Builds header + QUERY_DOCUMENTS + optional filter and binds parameters on comm; it
        /// neither executes nor caches the command. A pattern "king" is bound as "%king%", matching
        /// any name or author containing it; null, empty or "*" adds no filter.
        /// </summary>
        void setDocumentQueryText(IDbCommand comm, String header, String pattern, Int64 catId)
        {
            StringBuilder sb = new StringBuilder(header);

            sb.Append(QUERY_DOCUMENTS);

            if (!String.IsNullOrEmpty(pattern) && pattern != STRING_WILDCARD)
            {
                sb.Append(" AND (d.name LIKE :docPattern OR d.author LIKE :docPattern)");
                // A single :docPattern parameter serves both LIKE occurrences.
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":docPattern", "%" + pattern + "%"));
            }

            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":cat", catId));

            comm.CommandText = sb.ToString();
        }

        /// <summary>
        /// Sorts the list in place with List.Sort, which is not stable, so documents that compare
        /// equal, including every pair under NONE, may not keep the order the query returned them
        /// in.
        /// </summary>
        void sortDocs(List<DocumentInfo> docs, ItemSortOrder sort)
        {
            docs.Sort(
                (DocumentInfo one, DocumentInfo two) =>
                {

                    // Null entries order before non-null ones, and two nulls compare equal.
                    if (one == null && two == null)
                        return 0;
                    if (one == null)
                        return -1;
                    if (two == null)
                        return 1;
                    // The switch matches whole values, so a combination of several sort flags
                    // falls to the default branch, is logged and leaves items compared as equal.
                    switch (sort)
                    {

                        case ItemSortOrder.DATE_DOWNLOAD_DESC:
                        case ItemSortOrder.DATE_DOWNLOAD_ASC:
                            return -1 * one.LatestVersion.DownloadDate.CompareTo(two.LatestVersion.DownloadDate);

                        case ItemSortOrder.DATE_PUBLISH_DESC:
                        case ItemSortOrder.DATE_PUBLISH_ASC:
                            
                            return -1 * one.LatestVersion.PublishDate.CompareTo(two.LatestVersion.PublishDate);

                        case ItemSortOrder.USER_RATING_DESC:
                        case ItemSortOrder.USER_RATING_ASC:
                            return -1 * one.AverageVersionRating.CompareTo(two.AverageVersionRating);

                        case ItemSortOrder.NONE:
                            return 0;

                        default:
                            Log.Warning(null, "not supported paper sort = {0}", sort);
                            return 0;
                    }
                }
            );
        }


        /// <summary>
        /// Wyszukiwanie pozycji według przekazanych kryteriów.
        /// </summary>
        /// <param name="arg">Obiekt zawierający kryteria wyszukiwania.</param>
        /// <returns>Lista wyszukanych pozycji - może być pusta.</returns>
        public List<VersionInfo> FindAll(SearchArgument arg)
        {
            // Searches versions of every category: unlike find it passes no type, so getCondition
            // adds no category condition, and shelf arguments go to SqlShelfSearch after the
            // pattern is normalised.
            fixPattern(arg);
            //test2:wyszukiwanie z shelf table
            ShelfSearchArgument shelfArg = arg as ShelfSearchArgument;
            if (shelfArg != null)
                return SqlShelfSearch.BookShelfContent(shelfArg);

            IDbCommand comm = SqlDocDb.Instance.getCommand();
            StringBuilder sb = new StringBuilder("SELECT");

            // Writes the column list right after "SELECT", starting with a space, in the fixed
            // order of getSelectedFields.
            getSelectedFields(sb, arg.DetailsLevel);

            sb.Append(QUERY_FORMAT_ALL);

            getCondition(sb, arg, comm, null, false);
            
            getLikeStatement(sb, arg.Pattern, arg.Match, comm);
            
            // ORDER BY has to come before LIMIT, so this call order is fixed.
            getOrderByStatement(sb, arg.Order);
            
            sb.Append(LIMIT_STATEMENT);


            comm.CommandText = sb.ToString();

            // The paging values are bound after CommandText is set, which is harmless since they
            // are not part of the text, but they must be in place before getCachedCommand copies
            // parameters.
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_OFFSET, arg.Offset));
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_LIMIT, arg.Limit));

            comm = getCachedCommand(comm);

            // DetailsLevel is passed again so the mapping knows which columns the select list
            // holds.
            return SqlVersionMapping.getList(comm, arg.DetailsLevel);
        }

        public List<VersionInfo> FindBooks(SearchArgument arg)
        {
            return find(arg, DocumentTypes.EPUB);
        }

        public List<VersionInfo> FindPapers(SearchArgument arg)
        {
            return find(arg, DocumentTypes.PAPER);
        }

        public List<VersionInfo> FindApplications(SearchArgument arg)
        {
            return FindApplications(arg, false);
        }

        public List<VersionInfo> Sort(SearchArgument arg, List<VersionInfo> result)
        {
            throw new NotSupportedException();
        }



        public List<VersionInfo> FindApplications(SearchArgument arg, bool omitPlatformExtensions)
        {
            // Stored on the caller's argument, so it stays set if the same argument is reused;
            // getCondition reads it to exclude negative document ids.
            arg.OmitPlatformExtension = omitPlatformExtensions;
            return find(arg, DocumentTypes.APP);

        }

        /// <summary>
        /// Shared by the typed finders: the same pipeline as FindAll, without the shelf branch,
        /// plus a category condition from type, converted to ItemType by its underlying value.
        /// </summary>
        List<VersionInfo> find(SearchArgument arg, DocumentTypes type)
        {
            fixPattern(arg);

            IDbCommand comm = SqlDocDb.Instance.getCommand();
            StringBuilder sb = new StringBuilder("SELECT");

            getSelectedFields(sb, arg.DetailsLevel);

            sb.Append(QUERY_FORMAT_ALL);

            getCondition(sb, arg, comm, (ItemType)type, false);

            getLikeStatement(sb, arg.Pattern, arg.Match, comm);

            getOrderByStatement(sb, arg.Order);

            sb.Append(LIMIT_STATEMENT);

            comm.CommandText = sb.ToString();

            comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_OFFSET, arg.Offset));
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_LIMIT, arg.Limit));

            comm = getCachedCommand(comm);

            return SqlVersionMapping.getList(comm, arg.DetailsLevel);
        }

        internal static Int32 getCondition(StringBuilder sb, SearchArgument arg, IDbCommand comm, ItemType? type, Boolean includeTrash)
        {
            // Appends the WHERE clause for a version query, binds its parameters on comm and
            // returns how many conditions were written. count chooses between
            // FIRST_CONDITION_FORMAT (no leading AND) and CONDITION_FORMAT, so each block must
            // increment it after appending. With trash, catalogue items and samples excluded and
            // nothing else set, the clause reads "WHERE v.is_trashed = 0 AND v.size >= :size AND
            // v.is_sample = 0". Either the caller's flag or arg.IncludeTrashedItems turns the
            // trash filter off.
            includeTrash = includeTrash || arg.IncludeTrashedItems;

            Int32 count = 0;

            sb.Append(WHERE_BEGIN);

            if (!includeTrash)
            {
                ++count;
                sb.Append(EXLCUDE_TRASH_CONDITION);
                sb.Append("\r\n");
            }

            // PaperIssues gets no category condition, so it matches versions of every category.
            if (type.HasValue && type != ItemType.PaperIssues)
            {
                if (count > 0)
                    sb.AppendFormat(CONDITION_FORMAT, "d.id_category", "=", PARAM_TYPE);
                else
                    sb.AppendFormat(FIRST_CONDITION_FORMAT, "d.id_category", "=", PARAM_TYPE);
                // The enum is bound as its integer value.
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_TYPE, (int)type.Value));
                ++count;
            }

            if (arg.MinAccessCount.HasValue)
            {
                if (count > 0)
                    sb.AppendFormat(CONDITION_FORMAT, "v.total_access_count", ">=", PARAM_ACCESS_COUNT);
                else
                    sb.AppendFormat(FIRST_CONDITION_FORMAT, "v.total_access_count", ">=", PARAM_ACCESS_COUNT);
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_ACCESS_COUNT, arg.MinAccessCount.Value));
                ++count;
            }


            // Needs no parameter: IS NULL is written straight into the text.
            if (arg.OnlyNeverAccessed)
            {
                if (count > 0)
                    sb.AppendFormat(CONDITION_FORMAT, "v.last_access_time", "IS", "NULL");
                else
                    sb.AppendFormat(FIRST_CONDITION_FORMAT, "v.last_access_time", "IS", "NULL");
                ++count;
            }

            if (arg.MinUserRating.HasValue)
            {
                if (count > 0)
                {
                    sb.AppendFormat(CONDITION_FORMAT, "v.user_rating", ">=", PARAM_USER_RATING);
                }
                else
                {
                    sb.AppendFormat(FIRST_CONDITION_FORMAT, "v.user_rating", ">=", PARAM_USER_RATING);
                }
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_USER_RATING, arg.MinUserRating));
                ++count;
            }

            // Excluding catalogue items keeps only versions with size zero or more; the bound
            // value is the string "0".
            if (!arg.IncludeCatalogueItems)
            {
                if (count > 0)
                {
                    sb.AppendFormat(CONDITION_FORMAT, "v.size", ">=", PARAM_SIZE);
                }
                else
                {
                    sb.AppendFormat(FIRST_CONDITION_FORMAT, "v.size", ">=", PARAM_SIZE);
                }
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_SIZE, "0"));
                ++count;
            }

            if (arg.DocumentId.HasValue)
            {
                if (count > 0)
                {
                    sb.AppendFormat(CONDITION_FORMAT, "v.id_document", "=", PARAM_DOCUMENT);
                }
                else
                {
                    sb.AppendFormat(FIRST_CONDITION_FORMAT, "v.id_document", "=", PARAM_DOCUMENT);
                }
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_DOCUMENT, arg.DocumentId.Value));
                ++count;
            }

            if (arg.OnlyAccessedAfter.HasValue)
            {
                if (count > 0)
                    sb.AppendFormat(CONDITION_FORMAT, "v.last_access_time", ">=", PARAM_ACCESSED_AFTER);
                else
                    sb.AppendFormat(FIRST_CONDITION_FORMAT, "v.last_access_time", ">=", PARAM_ACCESSED_AFTER);
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(PARAM_ACCESSED_AFTER, arg.OnlyAccessedAfter.Value));
                ++count;
            }

            if (arg.OnlyRatedAfterLastSync.HasValue)
            {
                if (count > 0)
                    sb.AppendFormat(CONDITION_FORMAT, "v.user_rating_edited", ">", "0");
                else
                    sb.AppendFormat(FIRST_CONDITION_FORMAT, "v.user_rating_edited", ">", "0");
                ++count;
            }

            if (!arg.IncludeSamples)
            {
                if (count > 0)
                    sb.AppendFormat(CONDITION_FORMAT, "v.is_sample", "=", "0");
                else
                    sb.AppendFormat(FIRST_CONDITION_FORMAT, "v.is_sample", "=", "0");
                ++count;
            }

            // Document/version pairs are written into the text as literals, not parameters, so
            // each distinct list yields a distinct command text and cache key. Pairs (5,1) and
            // (7,2) give "((v.id_document = 5 AND v.version_number = 1) OR (v.id_document = 7 AND
            // v.version_number = 2) )".
            if (arg.IncludeList != null && arg.IncludeList.Count > 0)
            {
                if (count > 0)
                {
                    sb.Append(" AND (");
                }
                else
                {
                    sb.Append("(");
                }

                foreach (VersionIdentyficator ident in arg.IncludeList)
                {
                    sb.AppendFormat("(v.id_document = {0} AND v.version_number = {1}) OR ", ident.DocId, ident.Version);
                }
                // Removes the trailing "OR " left by the last pair; the space before it stays.
                sb.Remove(sb.Length - 3, 3);
                sb.Append(")");

                ++count;
            }

            // Excludes versions whose document id is negative.
            if (arg.OmitPlatformExtension)
            {
                if (count > 0)
                {
                    sb.AppendFormat(CONDITION_FORMAT, "v.id_document", ">=", 0);
                }
                else
                {
                    sb.AppendFormat(FIRST_CONDITION_FORMAT, "v.id_document", ">=", 0);
                }
                ++count;
            }

            // Requesting this throws after the earlier conditions and parameters were already
            // added to sb and comm.
            if (arg.OnlyNotSynchronized)
            {
                throw new NotSupportedException();
            }


            // With no condition, the "\r\nWHERE " just appended is cut off and replaced by a
            // space, leaving the query without a WHERE clause.
            if (count == 0)
                sb.Remove(sb.Length - WHERE_BEGIN.Length, WHERE_BEGIN.Length).Append(" ");

            return count;
        }

        internal static void getLikeStatement(StringBuilder sb, String pattern, SearchMatch sm, IDbCommand comm)
        {
            // Adds the text filter on document name, author and issue name. EXACT may not be
            // combined with PREFIX or SUFFIX; this check runs before the pattern is looked at, so
            // the combination throws even for an empty or wildcard pattern.
            if ((sm & SearchMatch.EXACT) != 0)
            {
                if ((sm & SearchMatch.PREFIX) != 0 || (sm & SearchMatch.SUFFIX) != 0)
                {
                    throw new System.Exception("exact match cannot be combined with suffix or prefix");
                }
            }

            // An empty or wildcard pattern adds neither the clause nor its parameters.
            if (String.IsNullOrEmpty(pattern) || pattern == STRING_WILDCARD)
                return;

            // Plain EXACT binds :pattern and its capital-letter variant
            // :patternCapitalLetter.
            if (sm == SearchMatch.EXACT)
            {
                // The value is bound without %, so LIKE has to match the whole field; pattern has
                // at least one character here because empty patterns returned above, and "tolkien"
                // gives "Tolkien" as the second value.
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(PATTERN_PARAM, pattern));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(PATTERN_CATIPAL_LETTER_PARAM, Char.ToUpper(pattern[0]) + pattern.Substring(1)));
                sb.Append(LIKE_STATEMENT);
                return;
            }

            // Every other flag combination builds the bound value from the flags: PREFIX puts %
            // before the pattern and SUFFIX puts % after it.
            StringBuilder sbParam = new StringBuilder();

            if ((sm & SearchMatch.PREFIX) != 0)
                sbParam.Append("%");
            
            sbParam.Append(pattern);

            if ((sm & SearchMatch.SUFFIX) != 0)
                sbParam.Append("%");

            comm.Parameters.Add(SqlDocDb.Instance.getParameter(PATTERN_PARAM, sbParam.ToString()));

            // The first pattern character sits at 1 when a leading % was added, otherwise at 0.
            // For PREFIX|SUFFIX and "king" the values are "%king%" and "%King%"; with neither flag
            // they are "king" and "King".
            int index = (((sm & SearchMatch.PREFIX) == 0) ? 0 : 1);
            // The capital-letter parameter is bound whenever the index points at a character
            // of the parameter, which holds for every non-empty pattern.
            if (index < sbParam.Length)
            {
                sbParam[index] = Char.ToUpper(sbParam[index]);
                
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(PATTERN_CATIPAL_LETTER_PARAM, sbParam.ToString()));
            }

            // Author is also compared against the capitalised value; name and issue name use only
            // :pattern.
            sb.Append(LIKE_STATEMENT);
        }

        const string PATTERN_PARAM = ":pattern";
        const string PATTERN_CATIPAL_LETTER_PARAM = ":patternCapitalLetter";

        /// <summary>
        /// Begins with AND and is appended right after the conditions from getCondition.
        /// </summary>
        const string LIKE_STATEMENT = "AND (d.name LIKE :pattern OR d.author LIKE :pattern OR d.author LIKE :patternCapitalLetter OR v.issue_name LIKE :pattern)";
        internal static void getOrderByStatement(StringBuilder sb, ItemSortOrder so)
        {
            // Turns the sort flags into an ORDER BY list. Opposite directions of one key may not
            // both be set, and these checks throw before anything is appended. Keys are written in
            // a fixed priority regardless of flag values: name, author, read date, rating, access
            // count, publish date, download date, version number.
            if (so == ItemSortOrder.NONE)
                return;

            if ((so & ItemSortOrder.AUTHOR_DESC) != 0 &&
                (so & ItemSortOrder.AUTHOR_ASC) != 0)
                throw new Exception("specified both sort by author asc and desc");

            if ((so & ItemSortOrder.NAME_DESC) != 0 &&
                (so & ItemSortOrder.NAME_ASC) != 0)
                throw new Exception("specified both sort by name asc and desc");
            if ((so & ItemSortOrder.DATE_READ_DESC) != 0 &&
                 (so & ItemSortOrder.DATE_READ_ASC) != 0)
                throw new Exception("specified both sort by date asc and desc");
            if ((so & ItemSortOrder.ACCESS_COUNT_DESC) != 0 &&
                (so & ItemSortOrder.ACCESS_COUNT_ASC) != 0)
                throw new Exception("specified both sort by access count asc and desc");
            if ((so & ItemSortOrder.USER_RATING_DESC) != 0 &&
                (so & ItemSortOrder.USER_RATING_ASC) != 0)
                throw new Exception("specified both sort by user rating asc and desc");
            if ((so & ItemSortOrder.DATE_DOWNLOAD_DESC) != 0 &&
                (so & ItemSortOrder.DATE_DOWNLOAD_ASC) != 0)
                throw new Exception("specified both sort by user rating asc and desc");
            if ((so & ItemSortOrder.DATE_PUBLISH_DESC) != 0 &&
                (so & ItemSortOrder.DATE_PUBLISH_ASC) != 0)
                throw new Exception("specified both sort by user rating asc and desc");
            if ((so & ItemSortOrder.VERSION_NUMBER_DESC) != 0 &&
                (so & ItemSortOrder.VERSION_NUMBER_ASC) != 0)
                throw new Exception("specified both sort by access count asc and desc");


            // Each key ends with a comma that the final step removes; NAME_ASC|DATE_PUBLISH_DESC
            // yields " ORDER BY d.name ASC, v.publish_date DESC".
            sb.Append(" ORDER BY");

            if ((so & ItemSortOrder.NAME_DESC) != 0)
            {
                sb.Append(" d.name DESC,");
            }
            else if ((so & ItemSortOrder.NAME_ASC) != 0)
            {
                sb.Append(" d.name ASC,");
            }
            if ((so & ItemSortOrder.AUTHOR_DESC) != 0)
            {
                sb.Append(" d.author DESC,");
            }
            else if ((so & ItemSortOrder.AUTHOR_ASC) != 0)
            {
                sb.Append(" d.author ASC,");
            }
            if ((so & ItemSortOrder.DATE_READ_DESC) != 0)
            {
                sb.Append(" v.last_access_time DESC,");
            }
            else if ((so & ItemSortOrder.DATE_READ_ASC) != 0)
            {
                sb.Append(" v.last_access_time ASC,");
            }
            if ((so & ItemSortOrder.USER_RATING_DESC) != 0)
            {
                sb.Append(" v.user_rating DESC,");
            }
            else if ((so & ItemSortOrder.USER_RATING_ASC) != 0)
            {
                sb.Append(" v.user_rating ASC,");
            }
            if ((so & ItemSortOrder.ACCESS_COUNT_DESC) != 0)
            {
                sb.Append(" v.total_access_count DESC,");
            }
            else if ((so & ItemSortOrder.ACCESS_COUNT_ASC) != 0)
            {
                sb.Append(" v.total_access_count ASC,");
            }
            if ((so & ItemSortOrder.DATE_PUBLISH_DESC) != 0)
            {
                sb.Append(" v.publish_date DESC,");
            }
            else if ((so & ItemSortOrder.DATE_PUBLISH_ASC) != 0)
            {
                sb.Append(" v.publish_date ASC,");
            }
            if ((so & ItemSortOrder.DATE_DOWNLOAD_DESC) != 0)
            {
                sb.Append(" v.download_date DESC,");
            }
            else if ((so & ItemSortOrder.DATE_DOWNLOAD_ASC) != 0)
            {
                sb.Append(" v.download_date ASC,");
            }
            if ((so & ItemSortOrder.VERSION_NUMBER_DESC) != 0)
            {
                sb.Append(" v.version_number DESC,");
            }
            else if ((so & ItemSortOrder.VERSION_NUMBER_ASC) != 0)
            {
                sb.Append(" v.version_number ASC,");
            }

            // Drops the comma after the last key.
            if (sb[sb.Length - 1] == ',')
                sb.Remove(sb.Length - 1, 1);
        }

        internal static void getSelectedFields(StringBuilder sb, Retrieval ret)
        {
            // Appends the select list for the flags in ret, each column followed by ", ", in the
            // fixed order of these checks rather than by flag value. v.total_words_count is
            // written whatever ret holds, so the list is never empty; ID|TITLE after "SELECT"
            // gives "SELECT v.id, v.total_words_count, d.name".
            sb.Append(" ");

            if ((ret & Retrieval.ACCESS_COUNT) != 0)
            {
                sb.Append("v.access_count, ");
            }
            if ((ret & Retrieval.DESCRIPTION) != 0)
            {
                sb.Append("v.description, ");
            }
            if ((ret & Retrieval.DOCUMENT_ID) != 0)
            {
                sb.Append("v.id_document, ");
            }
            
            if ((ret & Retrieval.DOWNLOAD_DATE) != 0)
            {
                sb.Append("v.download_date, ");
            }
            if ((ret & Retrieval.END_DATE) != 0)
            {
                sb.Append("v.end_date, ");
            }
            if ((ret & Retrieval.FILE_NAME) != 0)
            {
                sb.Append("v.file_name, ");
            }
            if ((ret & Retrieval.ID) != 0)
            {
                sb.Append("v.id, ");
            }
            if ((ret & Retrieval.IS_TRASHED) != 0)
            {
                sb.Append("v.is_trashed, ");
            }
            
            if ((ret & Retrieval.ISSUE_NAME) != 0)
            {
                sb.Append("v.issue_name, ");
            }
            if ((ret & Retrieval.LAST_ACCESS) != 0)
            {
                sb.Append("v.last_access_time, ");
            }
            if ((ret & Retrieval.LAST_POSITION) != 0)
            {
                sb.Append("v.last_access_pos, ");
            }
            if ((ret & Retrieval.PROGRESS) != 0)
            {
                sb.Append("v.progress, ");
            }
            if ((ret & Retrieval.PUBLISH_DATE) != 0)
            {
                sb.Append("v.publish_date, ");
            }
            if ((ret & Retrieval.RATING_EDITED) != 0)
            {
                sb.Append("v.user_rating_edited, ");
            }
            if ((ret & Retrieval.SIZE) != 0)
            {
                sb.Append("v.size, ");
            }
            if ((ret & Retrieval.START_DATE) != 0)
            {
                sb.Append("v.start_date, ");
            }
            if ((ret & Retrieval.TIME_SPENT) != 0)
            {
                sb.Append("v.time_spent, ");
            }
            if ((ret & Retrieval.TOTAL_ACCESS_COUNT) != 0)
            {
                sb.Append("v.total_access_count, ");
            }

            // ze względu na zliczanie ilości przeczytanych stron trzeba pobierać ten parametr za każdym razem
            sb.Append("v.total_words_count, ");

            if ((ret & Retrieval.TOTAL_TIME_SPENT) != 0)
            {
                sb.Append("v.total_time_spent, ");
            }
            if ((ret & Retrieval.USER_RATING) != 0)
            {
                sb.Append("v.user_rating, ");
            }
            if ((ret & Retrieval.VERSION) != 0)
            {
                sb.Append("v.version_number, ");
            }
            if ((ret & Retrieval.AUTHOR) != 0)
            {
                sb.Append("d.author, ");
            }
            if ((ret & Retrieval.TITLE) != 0)
            {
                sb.Append("d.name, ");
            }
            if ((ret & Retrieval.ID_CATEGORY) != 0)
            {
                sb.Append("d.id_category, ");
            }
            if ((ret & Retrieval.INDEX) != 0)
            {
                sb.Append("v.is_indexed, ");
            }
            if ((ret & Retrieval.IS_SAMPLE) != 0)
            {
                sb.Append("v.is_sample, ");
            }
            if ((ret & Retrieval.CONTENT_TYPE) != 0)
            {
                sb.Append("v.content_type, ");
            }
            if ((ret & Retrieval.AVAILABLE_VERSION) != 0)
            {
                sb.Append("v.available_version, ");
            }
            if ((ret & Retrieval.SELECTED_CONTENT_TYPE) != 0)
            {
                sb.Append("v.selected_content_type, ");
            }
            if ((ret & Retrieval.IS_HYBRID) != 0)
            {
                sb.Append("v.is_hybrid, ");
            }
            if ((ret & Retrieval.IS_UNLIMITED) != 0)
            {
                sb.Append("v.is_unlimited, ");
            }
            if ((ret & Retrieval.REGION_DATA) != 0)
            {
                sb.Append("v.read_range, ");
            }
            if ((ret & Retrieval.RALMETRA_PAGES) != 0)
            {
                sb.Append("v.total_ralmetra_pages, ");
            }
            // LAST_SYNC_DATES adds two columns, the position sync and the rating sync.
            if ((ret & Retrieval.LAST_SYNC_DATES) != 0)
            {
                sb.Append("v.last_position_sync, ");
                sb.Append("v.last_rating_sync, ");
            }
            if ((ret & Retrieval.PRESENTATION_MODE) != 0)
            {
                sb.Append("v.presentation_mode, ");
            }
            // AUDIO_DATA adds nine columns in one step, in this order.
            if ((ret & Retrieval.AUDIO_DATA) != 0)
            {
                sb.Append("v.audio_duration, ").
                    Append("v.audio_voice, ").
                    Append("v.audio_is_tts, ").
                    Append("v.linked_ebook_ver_id, ").
                    Append("v.audio_map_file, ").
                    Append("v.has_linked_audio, ").
                    Append("v.synced_audio_is_artificial, ").
                    Append("v.synced_audio_voice_name, ").
                    Append("v.synced_audio_duration, ");
            }
            if ((ret & Retrieval.LINKED_AUDIO) != 0)
            {
                sb.Append("v.linked_audiobook_ver_id, ");
            }
            if ((ret & Retrieval.LAST_POSITION_MODIFIED) != 0)
            {
                sb.Append("v.last_position_modified, ");
            }
            if ((ret & Retrieval.FIRST_DOWNLOAD_DATE) != 0)
            {
                sb.Append("v.first_download_date, ");
            }
            if ((ret & Retrieval.IS_REVOKED) != 0)
            {
                sb.Append("v.is_revoked, ");
            }
            if ((ret & Retrieval.LAST_LOCAL_POSITION) != 0)
            {
                sb.Append("v.last_local_pos, ");
            }
            if ((ret & Retrieval.TRASH_TS) != 0)
            {
                sb.Append("v.last_trash_change, ");
            }
            if ((ret & Retrieval.COVER_URL) != 0)
            {
                sb.Append("v.cover_url, ");
            }
            if ((ret & Retrieval.RATING_DIALOG_SHOWN) != 0)
            {
                sb.Append("v.rating_dialog_shown, ");
            }
            // Last optional column; the removal after it strips the ", " following whichever
            // column came last, and there is always one because total_words_count is
            // unconditional.
            if ((ret & Retrieval.LAST_MODIFICATION_DATE) != 0)
            {
                sb.Append("v.last_modification_date, ");
            }

            // usuwanie niepotrzebnego przecinka na końcu, być spacja na początku
            if (sb.Length > 0)
                sb.Remove(sb.Length - 2, 2);
        }
    }
}
