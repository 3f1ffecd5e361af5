/*
 * Maps rows of the Version table, sometimes joined with Document, to VersionInfo objects. Single
 * lookups build or reuse a command and run it through getOne, which reads at most one row and
 * chooses SqlCatalogueVersionInfo or SqlVersionInfo from the size column. List queries go through
 * getList, which reuses instances already held in DocumentCache.Versions. For the flexible
 * queries, SqlSearch.getSelectedFields builds the SELECT column list from Retrieval flags. The
 * remaining members count versions, reset per-version sync counters, and delete a version with its
 * shelf and content rows, plus its document when it was the last version.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Ralmetra.Reader.Db.Cache;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    class SqlVersionMapping : IVersionInfoMapping
    {
        #region Prepared statemets
        /// <summary>
        /// Created and prepared on first use by getLatestVerCommand and reused afterwards, so its
        /// parameters must be cleared before a new document id is bound.
        /// </summary>
        IDbCommand selectLatestVersion = null;
        private const string SELECT_LATEST_VERSION_COMM = @"SELECT * FROM Version 
													WHERE id_document = :id
													ORDER BY version_number DESC LIMIT 1;";
        #endregion

        /// <summary>
        /// Version 1, loaded once with all fields by Notepad and then kept.
        /// </summary>
        private VersionInfo notepad;

        private IDbCommand getLatestVerCommand()
        {
            if (selectLatestVersion == null)
            {
                selectLatestVersion = SqlDocDb.Instance.getCommand(true);
                selectLatestVersion.CommandText = SELECT_LATEST_VERSION_COMM;
                selectLatestVersion.Prepare();
            }
            return selectLatestVersion;
        }

        #region IVersionInfoMapping Members

        public Ralmetra.Reader.Db.Documents.VersionInfo Notepad
        {
            get 
            {
                // A loaded value is never reloaded, but a null result is retried on the next
                // access.
                if (notepad == null) notepad = getById(1, Retrieval.ALL_VERSION);
                return notepad;
            }
        }

        public VersionInfo getById(long id)
        {
            return getById(id, Retrieval.DEFAULT);
        }

        public Ralmetra.Reader.Db.Documents.VersionInfo getById(long id, Retrieval retrieval)
        {
            // SIZE is always added because getOne reads the size column to choose the concrete
            // type.
            retrieval |= Retrieval.SIZE;
            IDbCommand comm = SqlDocDb.Instance.getCommand();
            StringBuilder builder = new StringBuilder("SELECT ");

            SqlSearch.getSelectedFields(builder, retrieval);

            builder.Append(" FROM Version v ");
            // Author, category, title and content type come from the Document table, so the join
            // is added only when one of them is requested.
            if ((retrieval & Retrieval.AUTHOR) != 0 
                || (retrieval & Retrieval.ID_CATEGORY) != 0
                || (retrieval & Retrieval.TITLE) != 0
                || (retrieval & Retrieval.CONTENT_TYPE) != 0)
            {
                builder.Append(" JOIN Document d ON v.id_document = d.id ");
            }

            builder.Append(" WHERE v.id = :id;");

            comm.CommandText = builder.ToString();
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));

            return getOne(comm, retrieval);
        }

        public VersionInfo getLatestVersion(long docId)
        {
            IDbCommand comm = getLatestVerCommand();
            // The shared prepared command still carries the previous call's parameter, so it is
            // cleared before the new id is bound.
            comm.Parameters.Clear();
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", docId));      
            return getOne(comm, Retrieval.DEFAULT);
        }

        public VersionInfo getVersionInfo(long docId, long version)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // SELECT * includes the size column that getOne needs.
                comm.CommandText = @"SELECT * FROM Version 
								WHERE id_document = :id
								AND version_number = :ver;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", docId));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", version));

                return getOne(comm, Retrieval.DEFAULT);
            }
        }
    
        public bool exists(long docId, long version)
        {
            IDbCommand comm = SqlDocDb.Instance.getCommand();

            comm.CommandText = @"SELECT Count(id) FROM Version 
							WHERE id_document = :id
							AND version_number = :ver;";
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", docId));
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", version));

            // Returns true only when exactly one row matches; zero or several matching rows give
            // false.
            return SqlDatabase.getValue<int>(comm.ExecuteScalar()) == 1;
        }

        public List<VersionInfo> getNonIndexed()
        {
            IDbCommand comm = SqlDocDb.Instance.getCommand();
            StringBuilder builder = new StringBuilder("SELECT ");

            // These fields apply only to versions not already in DocumentCache.Versions, because
            // getList returns cached instances as they are.
            Retrieval retrieval = Retrieval.ID
                | Retrieval.SIZE
                | Retrieval.DOCUMENT_ID
                | Retrieval.VERSION
                | Retrieval.DOWNLOAD_DATE
                | Retrieval.PUBLISH_DATE
                | Retrieval.FILE_NAME
                | Retrieval.LAST_POSITION
                | Retrieval.LAST_ACCESS
                | Retrieval.ACCESS_COUNT
                | Retrieval.USER_RATING
                | Retrieval.DESCRIPTION
                | Retrieval.ISSUE_NAME
                | Retrieval.IS_TRASHED
                | Retrieval.PROGRESS
                | Retrieval.TOTAL_ACCESS_COUNT
                | Retrieval.START_DATE
                | Retrieval.END_DATE
                | Retrieval.INDEX
                | Retrieval.IS_SAMPLE
                | Retrieval.AVAILABLE_VERSION
                | Retrieval.SELECTED_CONTENT_TYPE
                | Retrieval.IS_HYBRID
                | Retrieval.IS_UNLIMITED
                | Retrieval.PRESENTATION_MODE
                | Retrieval.AUDIO_DATA
                | Retrieval.IS_REVOKED
                | Retrieval.SYNC_AUDIO_DATA
                | Retrieval.LAST_POSITION_MODIFIED
                | Retrieval.FIRST_DOWNLOAD_DATE
                | Retrieval.LINKED_AUDIO
                | Retrieval.LAST_LOCAL_POSITION
                | Retrieval.COVER_URL
                | Retrieval.RATING_DIALOG_SHOWN
                | Retrieval.LAST_MODIFICATION_DATE;
            SqlSearch.getSelectedFields(builder, retrieval);

            // Returns only versions not yet indexed whose document id is at least 100;
            // getNonIndexedCount counts with the same filter.
            builder.Append(" FROM Version v JOIN Document d on v.id_document = d.id WHERE v.is_indexed = 0 and v.id_document >= 100;");

            comm.CommandText = builder.ToString();

            return getList(comm, retrieval);
        }

        /// <summary>
        /// Versions with no Content row, leaving out samples, manuals and platform extensions.
        /// </summary>
        public List<VersionInfo> getNoContentVersions()
        {
            IDbCommand comm = SqlDocDb.Instance.getCommand();
            StringBuilder builder = new StringBuilder("SELECT ");
            SqlSearch.getSelectedFields(builder, Retrieval.DEFAULT);
            builder.Append(" FROM Version v WHERE NOT EXISTS (SELECT 1 FROM Content c WHERE c.id_version = v.id);");
            comm.CommandText = builder.ToString();
            // The exclusion runs in memory, so the query first builds every version that has no
            // content.
            return getList(comm, Retrieval.DEFAULT).FindAll(ver => !(ver.IsSample || ver.IsManual || ver.IsPlatformExtension));
        }

        /// <summary>
        /// Deletes every unlimited version (and a document left without versions).
        /// </summary>
        public void RemoveAllUnlimited()
        {
            SearchArgument sa = new SearchArgument();
            sa.OnlyUnlimited = true;
            // ItemSearch.FindAll with OnlyUnlimited set supplies the versions, and each one is
            // deleted separately through delete(VersionInfo).
            foreach (var item in ItemSearch.FindAll(sa))
                delete(item);
        }

        public int getNonIndexedCount()
        {
            IDbCommand comm = SqlDocDb.Instance.getCommand();
            comm.CommandText = string.Format("SELECT Count(id) FROM Version WHERE is_indexed = 0 and id_document >= {0}", 100);
            return SqlDatabase.getValue<int>(comm.ExecuteScalar());
        }

        public int getNeverAccessedCount(long? categoryId)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("SELECT Count(v.id) FROM Version v ");
                if (categoryId != null)
                {
                    builder.Append(" JOIN Document d ON v.id_document = d.id ");
                }
                // Counts versions whose last access time is NULL, skipping trashed versions and
                // the two fixed ids excluded below.
                builder.Append(" WHERE v.last_access_time IS NULL ");
                builder.AppendFormat(" AND {0} ", " v.is_trashed = 0 ");
                builder.AppendFormat(" AND v.id_document >= {0} ", 0);
                builder.AppendFormat(" AND v.size >= {0} ", 0);
                builder.AppendFormat(" AND v.id != {0} ", 50L);
                builder.AppendFormat(" AND v.id != {0} ", 51L);
                // The join added above and the filter added here both depend on categoryId, so the
                // alias d appears only when it is referenced.
                if (categoryId != null)
                {
                    builder.Append(" AND d.id_category=:cat");
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":cat", categoryId.Value));
                }
                comm.CommandText = builder.ToString();

                return SqlDatabase.getValue<int>(comm.ExecuteScalar());
            }
        }

        public bool delete(VersionInfo ver)
        {
            // The document id is needed to decide whether the parent document must also be
            // removed.
            return delete(ver.Id, ver.DocumentId);
        }

        public bool delete(long id, long docId)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // One batch removes the version row and the shelf and content rows that point to
                // it, all matched by the same :id.
                comm.CommandText = @"DELETE FROM Version
								 WHERE id = :id;
								 DELETE FROM BookShelf_Version
								 WHERE id_version = :id;
                                 DELETE FROM Content
                                 WHERE id_version = :id;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));

                comm.ExecuteNonQuery();

                // The command is reused, so the version id parameter is cleared before :id is
                // bound again, this time to the document id.
                comm.Parameters.Clear();
                comm.CommandText = @"SELECT Count(id)
								 FROM Version 
								 WHERE id_document = :id";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", docId));

                object res = comm.ExecuteScalar();

                // When no versions remain, the document is deleted and true is returned; false
                // means the document still has other versions.
                if (SqlDatabase.getValue<int>(res) == 0)
                {
                    DocumentInfo.delete(docId);
                    return true;
                }
                return false;
            }
        }

        public void setUpToDate()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                DateTime now = DateTime.Now;
                // Resets time spent, access count and edited rating for every non-trashed version,
                // and stamps both sync times with one shared current time.
                comm.CommandText = @"UPDATE Version
							SET time_spent = 0, access_count = 0, user_rating_edited = NULL,
                                last_position_sync = :date, last_rating_sync = :date
							WHERE is_trashed = 0;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":date", now));

                comm.ExecuteNonQuery();
            }
        }
        #endregion

        #region Helpers

        internal static List<VersionInfo> getList(IDbCommand comm, Retrieval retrieval)
        {
            List<VersionInfo> result = new List<VersionInfo>();
            using (IDataReader reader = comm.ExecuteReader())
            {
                // The cache stays locked for the whole read, so the lookup and the insert for each
                // id happen together.
                lock (DocumentCache.Versions)
                {
                    while (reader.Read())
                    {
                        long id = SqlDatabase.getValue<long>(reader, "id");
                        // An id that is already cached returns the existing instance as it is,
                        // even if that instance was built with fewer Retrieval fields than this
                        // query requests.
                        if (DocumentCache.Versions.ContainsKey(id))
                        {
                            result.Add(DocumentCache.Versions[id]);
                        }
                        else
                        {
                            SqlVersionInfo info = new SqlVersionInfo(reader, retrieval);
                            DocumentCache.Versions[id] = info;
                            result.Add(info);
                        }
                    }
                }
            }
            return result;
        }

        private VersionInfo getOne(IDbCommand comm, Retrieval retrieval)
        {
            // SingleRow limits the read to the first row, so any further matches are ignored.
            using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow))
            {
                if (reader.Read())
                {
                    long size = SqlDatabase.getValue<long>(reader, "size");
                    // A size of -1 or -2 selects the catalogue variant, which is built from the
                    // reader without the retrieval flags.
                    if (size == -1 || size == -2)
                    {
                        return new SqlCatalogueVersionInfo(reader);
                    }
                    return new SqlVersionInfo(reader, retrieval);
                }
            }

            // When no row matches, the result is null.
            return null;
        }

        #endregion
    }
}
