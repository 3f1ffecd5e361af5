/*
 * Implements ICacheStorage by running fixed SQL queries through a command from SqlDocDb.Instance
 * and turning each row into an Sql-backed info object. Each method opens its own command and
 * reader in using blocks, so both are disposed even when reading throws. The set-based content
 * read depends on versions the caller already holds, such as those from getAllVersions, because
 * rows are attached to those passed VersionInfo objects by id.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.Sql;
using Ralmetra.Reader.Db.Sql.Documents;

namespace Ralmetra.Reader.Db.Cache
{
    internal class SqlCacheStorage : ICacheStorage
    {
        #region ICacheStorage Members

        public List<DocumentInfo> getAllDocuments()
        {
            var ret = new List<DocumentInfo>();

            using (var cmd = SqlDocDb.Instance.getCommand())
            {
                cmd.CommandText = @"SELECT * FROM Document";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ret.Add(new SqlDocumentInfo(reader));
                    }
                }
            }
            return ret;
        }

        public List<VersionInfo> getAllVersions()
        {
            var ret = new List<VersionInfo>();

            using (var cmd = SqlDocDb.Instance.getCommand())
            {
                cmd.CommandText = @"SELECT * FROM Version";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Versions are read with Retrieval.ALL_VERSION, which is every flag except
                        // AUTHOR, TITLE and ID_CATEGORY.
                        ret.Add(new SqlVersionInfo(reader, Retrieval.ALL_VERSION));
                    }
                }
            }
            return ret;
        }

        public Dictionary<VersionInfo, List<ContentInfo>> getAllContent(IEnumerable<VersionInfo> vers)
        {
            using (var cmd = SqlDocDb.Instance.getCommand())
            {
                // Rows are appended in read order, so sorting by idx here leaves each version's
                // list in ascending idx order.
                cmd.CommandText = @"SELECT * FROM Content ORDER BY idx ASC";

                var ret = new Dictionary<VersionInfo, List<ContentInfo>>();

                // Every passed version gets an empty list first, so versions with no content rows
                // still appear in the result; a repeated version just resets its own entry.
                foreach (var v in vers)
                {
                    ret[v] = new List<ContentInfo>();
                }

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var versionId = SqlDatabase.getValue<long>(reader, "id_version");
                        // This scans all keys for each row, and First throws
                        // InvalidOperationException when a row's id_version matches no passed
                        // version, so vers must cover every version present in Content.
                        var versionInfo = ret.Keys.Where(v => v.Id == versionId).First();

                        ret[versionInfo].Add(new SqlContentInfo(reader, versionInfo));
                    }

                    return ret;
                }
            }
        }

        public List<ContentInfo> getAllContent(VersionInfo ver)
        {
            using (var cmd = SqlDocDb.Instance.getCommand())
            {
                cmd.CommandText = @"SELECT * FROM Content WHERE id_version = :ver ORDER BY idx ASC";
                // The version id is bound as the :ver parameter rather than spliced into the SQL
                // text.
                cmd.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", ver.Id));

                var ret = new List<ContentInfo>();

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ret.Add(new SqlContentInfo(reader, ver));
                    }

                    return ret;
                }
            }
        }

        public List<ShelfItem> getShelfItems()
        {
            var ret = new List<ShelfItem>();

            using (var cmd = SqlDocDb.Instance.getCommand())
            {
                // Only assignments whose shelf has removed = 0 are returned, newest assignment
                // first; each row becomes one ShelfItem holding the shelf id and the version id.
                cmd.CommandText = @"SELECT id_shelf, id_version 
                                     FROM BookShelf_Version 
                                     JOIN BookShelf on id = id_shelf
                                     WHERE removed = 0
                                     ORDER BY assingment_date DESC;";

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ShelfItem item = new ShelfItem();
                        // This getValue overload takes the column value itself, unlike the
                        // reader-and-column-name overload used for content rows.
                        item.shelfId = SqlDatabase.getValue<long>(reader["id_shelf"]);
                        item.versionId = SqlDatabase.getValue<long>(reader["id_version"]);
                        ret.Add(item);
                    }

                    return ret;
                }
            }
        }
        #endregion
    }
}
