/*
 * Represents one row of the Document table and writes it back, together with pending version
 * changes and the document's DRM key. The constructor reads a row, optionally with extra aggregate
 * columns. Counts, ratings and version lists are fetched on demand through ItemSearch, VersionInfo
 * and DocumentCache. save hands persistChanges to DocumentCache, and persistChanges writes the
 * document row, then applies the versionsDeleted and versionsAdded sets, then saves the key. The
 * new-version count and the DRM key are cached in fields after their first lookup.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

using Ralmetra.Core.Utils.Encryption;
using Mono.Data.Sqlite;

using Ralmetra.Reader.Db.Cache;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    class SqlDocumentInfo : DocumentInfo
    {
        /// <summary>
        /// Only the id is set; every other property keeps its default until it is assigned.
        /// </summary>
        internal SqlDocumentInfo(long id)
        {
            Id = id;
        }

        internal SqlDocumentInfo(IDataReader reader) : this(reader, false)
        {
        }
        internal SqlDocumentInfo(IDataReader reader, bool loadVerStats)
        {
            Id = SqlDatabase.getValue<long>(reader,"id");
            Name = (string)reader["name"];
            // NULL temp_file and author columns become null strings instead of failing the string
            // cast.
            TempFileName = reader["temp_file"] != null && !reader["temp_file"].Equals(DBNull.Value)
                    ? (string)reader["temp_file"]
                    : null;
            UpdateState = SqlDatabase.getValue<int>(reader, "update_state");
            UpdatePolicy = SqlDatabase.getValue<int>(reader, "update_policy");
            Author = reader["author"] != null && !reader["author"].Equals(DBNull.Value)
                    ? (string)reader["author"]
                    : null;
            // The integer column becomes a flag, and only the value 1 gives true.
            AutoUpdate = SqlDatabase.getValue<int>(reader, "auto_update") == 1;
            catId = SqlDatabase.getValue<long>(reader, "id_category");
            IsLocalOnly = SqlDatabase.getValue<bool>(reader, "is_imported");

            // The avg, latestId, latestDate and latestIcon columns are read only when loadVerStats
            // is set, so the query must supply them in that case.
            if (loadVerStats)
            {
                averageRating = SqlDatabase.getValue<double>(reader["avg"]);
                latestVerId = SqlDatabase.getValue<long>(reader["latestId"]);
                latestDate = SqlDatabase.getValue<DateTime>(reader["latestDate"]);
                // The icon path is built around the latest icon value; for example, "42" gives
                // "/42/miniature.jpg".
                latestIcon = string.Format("/{0}/{1}", SqlDatabase.getValue<string>(reader["latestIcon"]), "miniature.jpg");
            }
        }

        public override bool hasVersion(long version)
        {
            return VersionInfo.exists(Id, version);
        }

        private int? newIssueCount;
        public override int NeverAccesedVersionCount
        {
            get
            {
                // Platform extensions and manual documents report zero without running a search.
                if (IsPlatformExtension || IsManual)
                    return 0;

                if (newIssueCount != null)
                    return newIssueCount.Value;

                var search = new SearchArgument()
                {
                    DetailsLevel = Retrieval.ID,
                    Pattern = "*",
                    DocumentId = Id,
                    IncludeCatalogueItems = false,
                    IncludeSamples = false,
                    OnlyNeverAccessed = true
                };

                // The count is searched once and cached. Later reads return the cached value,
                // which only decreaseAccessedVersionCount changes.
                newIssueCount = ItemSearch.TotalMatchingItems(search, null);

                return newIssueCount.Value;
            }
        }

        public override void decreaseAccessedVersionCount()
        {
            // Before the count has been computed there is nothing to adjust, so the call is
            // ignored.
            if(newIssueCount == null)
                return;

            newIssueCount--;

            // The count is clamped at zero: a cached 5 becomes 4, while a cached 0 drops to -1 and
            // is reset to 0.
            newIssueCount = Math.Max(0, newIssueCount.Value);
        }

        private bool hasDrmKey = true;
        private DocumentKey drmKey;
        public override EncryptionKey DrmKey
        {
            get
            {
                // hasDrmKey turns false after a lookup finds no key, so a missing key is looked up
                // only once, until the setter assigns one.
                if (drmKey == null && hasDrmKey)
                {
                    drmKey = DocumentKey.KeyForDocument(this);
                    if (drmKey == null)
                        hasDrmKey = false;
                }

                if (drmKey == null)
                    return null;

                return drmKey.Key;
            }
            set
            {
                // When no key was loaded, a new SqlDocumentKey bound to this document's id is
                // created to hold the value. It reaches the key store only through persistChanges.
                if (drmKey == null)
                    drmKey = new SqlDocumentKey() {DocumentId = Id};

                drmKey.Key = value;

                hasDrmKey = true;
            }
        }

        public override int VersionCount
        {
            get
            {
                return DocumentCache.getVersionCount(this);
            }
        }

        protected override double getAverageRatingFromDb()
        {
            return DocumentCache.getAverageRating(this);
        }

        public override VersionInfo[] Versions
        {
            get
            {
                // Stored versions come newest first. Pending additions are placed ahead of them
                // and versions marked for deletion are filtered out, so the array reflects unsaved
                // changes.
                var vars = ItemSearch.FindAll(new SearchArgument { Limit = -1, DocumentId = Id, Order = ItemSortOrder.VERSION_NUMBER_DESC, Pattern = "*" });
                var newVars = new List<VersionInfo>(versionsAdded.Values);
                foreach (var versionInfo in vars)
                    if (!versionsDeleted.ContainsKey(versionInfo.Id))
                        newVars.Add(versionInfo);
                return newVars.ToArray();
            }
        }

        public override void save()
        {
            // persistChanges is passed as a delegate, so the database writes below happen only
            // when DocumentCache invokes it.
            DocumentCache.updateOrInsertDocument(this, persistChanges, true);
        }

        private void persistChanges()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // REPLACE INTO serves as both insert and update: an existing row with the same id
                // is replaced by the full set of values.
                comm.CommandText =
                                    @"REPLACE INTO Document
                                        (id, name,
                                         temp_file, update_state, update_policy,
                                         id_subscription, author, auto_update, id_category, is_imported)
                                        VALUES (:id, :name,
                                         :temp, :state, :policy,
                                         :subs, :author, :autoupdate, :cat, :imported);";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":name", Name));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":temp", TempFileName));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":state", UpdateState));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":policy", UpdatePolicy));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":author", Author));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":autoupdate", AutoUpdate));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":cat", Category.Id));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":imported", IsLocalOnly));
                // id_subscription is always written as NULL.
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":subs", null));

                comm.ExecuteNonQuery();
                // Versions and the key are written only after the document row.
                updateVersions();
                
                // The key is saved only when one was loaded or assigned and it holds a value.
                if (drmKey != null && drmKey.Key != null)
                    drmKey.save();
            }
        }

        private void updateVersions()
        {
            if (versionsDeleted.Count > 0)
            {
                // One command is reused for every deletion. Clearing the parameters after each run
                // keeps :id bound only once.
                var comm = SqlDocDb.Instance.getCommand();
                comm.CommandText = "DELETE FROM Version WHERE id = :id;";
                foreach (var pair in versionsDeleted)
                {
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", pair.Key));
                    comm.ExecuteNonQuery();
                    comm.Parameters.Clear();
                }
            }

            foreach (KeyValuePair<long, VersionInfo> pair in versionsAdded)
            {
                pair.Value.save();
            }

            // Both pending sets are emptied so that a later save does not repeat these deletions
            // and saves.
            versionsAdded.Clear();
            versionsDeleted.Clear();
        }
    }
}
