/*
 * Queries and deletes rows in the Sample table, whose full_doc_id and full_version point at the
 * full book. sampleExists and delete share one filter: with forBook true they match any version of
 * the book, otherwise only the given version. delete works through several steps in order. It
 * removes the sample's folder on disk, hands the ids to VersionInfo.delete, flags the sample's
 * text fragments as removed, and then deletes its Sample and TimeStats rows.
 */
using System;
using System.Data;
using System.IO;

using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.Sql.UserItems;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    class SqlSampleMapping : ISampleMapping
    {
        public bool sampleExists(Int64 id, Int64 ver, Boolean forBook)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Example: forBook false gives "... WHERE full_doc_id = :doc AND full_version =
                // :ver". forBook true drops the version clause, and :ver is then never bound.
                comm.CommandText = "SELECT Count(id) FROM Sample WHERE full_doc_id = :doc" +
                                   ((forBook) ? "" : " AND full_version = :ver");

                if (!forBook)
                {
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", ver));
                }

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":doc", id));

                // True when at least one matching sample is stored.
                return (SqlDatabase.getValue<Int32>(comm.ExecuteScalar()) > 0);
            }
        }

        public SampleInfo getByVersionId(Int64 id)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Sample.id holds the version id, so this lookup is by version; null when no row
                // exists.
                comm.CommandText = "SELECT * FROM Sample WHERE id = :id";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));

                using (IDataReader reader = comm.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return new SqlSampleInfo(reader);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Usunięcie próbki
        /// </summary>
        /// <param name="id">Id usuwanej próbki</param>
        /// <param name="ver">Versja usuwanej próbki</param>
        /// <param name="forBook">Czy tylko dla sample</param>
        public void delete(Int64 id, Int64 ver, Boolean forBook)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Same filter as sampleExists. SingleRow means only the first matching sample is
                // handled, even when forBook matches several versions.
                comm.CommandText = "SELECT id, id_doc FROM Sample WHERE full_doc_id = :doc " +
                                   ((forBook) ? "" : " AND full_version = :ver");

                if (!forBook)
                {
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", ver));
                }

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":doc", id));

                Int64 verId;
                Int64 docId;

                using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (!reader.Read())
                    {
                        // When nothing matches, no file or row is touched.
                        return;
                    }

                    verId = SqlDatabase.getValue<Int64>(reader["id"]);
                    docId = SqlDatabase.getValue<Int64>(reader["id_doc"]);
                }

                // clearFiles looks up the folder through the Version row for verId, and it runs
                // before VersionInfo.delete receives the same ids.
                this.clearFiles(verId);
                VersionInfo.delete(verId, docId);

                comm.Parameters.Clear();
                // Fragments are flagged removed rather than deleted. Their version is set to an
                // edit time that ASqlSynchronizableItem.getEditTime derives from the last notes
                // sync date.
                comm.CommandText = @"UPDATE Text_Fragment
                                 SET removed = 1, version = :ticks
                                 WHERE id_version = :ver;";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", verId));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ticks",
                    ASqlSynchronizableItem.getEditTime(SqlDocDb.Instance.SynchronizationDates.LastSyncNotes)));

                comm.ExecuteNonQuery();
                comm.Parameters.Clear();

                // Both id and id_doc must match, so only the exact sample row read above is
                // removed.
                comm.CommandText = @"DELETE FROM Sample WHERE id = :id AND id_doc = :doc";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", verId));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":doc", docId));

                comm.ExecuteNonQuery();

                comm.Parameters.Clear();
                comm.CommandText = @"DELETE FROM TimeStats WHERE id_version = :id";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", verId));
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Treats the Version row's file_name as a folder under DocumentFolder and deletes it with
        /// all its contents when it exists. Any exception inside the try is logged as a warning and
        /// swallowed, so delete carries on with the database steps.
        /// </summary>
        private void clearFiles(Int64 verId)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT file_name FROM Version WHERE id = :id;";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", verId));

                String dir = SqlDatabase.getValue<String>(comm.ExecuteScalar());
                try
                {
                    String path = Path.Combine(SqlConfig.Instance.DocumentFolder, dir);
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                }
                catch (Exception exc)
                {
                    Log.Warning(null, "unable to remove sample: {0}", exc);
                }
            }
        }
        /// <summary>
        /// Counts every Sample row, whatever book or version it belongs to.
        /// </summary>
        public Int32 GetCount()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT Count(*) FROM Sample";
                return SqlDatabase.getValue<Int32>(comm.ExecuteScalar());
            }
        }
    }
}
