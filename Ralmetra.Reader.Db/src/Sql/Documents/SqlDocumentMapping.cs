/*
 * Reads, updates and deletes rows of the Document table and wraps them as SqlDocumentInfo objects.
 * Lookups by id share one prepared static command, while the other members create a command per
 * call. getList turns any query's rows into documents and is also used by other classes in the
 * assembly. Deleting a document also removes its Syn_Item rows and, when activated, its stored
 * key.
 */
using System.Data;
using System.Text;
using System.Linq;
using System.Collections.Generic;

using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Core.Utils.Diag;
using Mono.Data.Sqlite;
using Ralmetra.Reader.Db.Sql.Encrypted;

using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    class SqlDocumentMapping : IDocumentInfoMapping
    {

        #region IDocumentMapping Members

        public DocumentInfo getById(long id)
        {
            // The shared command keeps the parameters from the previous call, so they are cleared
            // before the new id is bound.
            IDbCommand comm = getSelectByIdComm();
            comm.Parameters.Clear();
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));
            using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow))
            {
                if (!reader.Read())
                    return null;

                return new SqlDocumentInfo(reader);
            }
        }

        private static IDbCommand selectById;
        private static IDbCommand getSelectByIdComm()
        {
            // The command is created and prepared on first use, then kept in a static field and
            // shared by every instance.
            if (selectById == null)
            {
                selectById = SqlDocDb.Instance.getCommand(true);
                selectById.CommandText = "SELECT * FROM Document WHERE id = :id;";

                selectById.Prepare();
            }

            return selectById;
        }

        public List<DocumentInfo> AllCustom
        {
            get
            {
                using (IDbCommand comm = SqlDocDb.Instance.getCommand())
                {
                    // Only rows with a positive id are returned.
                    comm.CommandText = string.Format("SELECT * FROM Document WHERE id > 0;");
                    return getList(comm);
                }
            }
        }


        public List<DocumentInfo> PlatformExtensions
        {
            get
            {
                // A new list holding only the notepad document is built on every read.
                return new List<DocumentInfo>() { VersionInfo.Notepad.Document };
            }
        }

        public void setAutoUpdateAll(bool autoUpdate)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = "UPDATE Document SET auto_update = :a;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":a", autoUpdate));
                comm.ExecuteNonQuery();
            }
        }

        public bool IsAutoUpdateAll
        {
            get
            {
                using (IDbCommand comm = SqlDocDb.Instance.getCommand())
                {
                    comm.CommandText = "SELECT Count(id) FROM Document WHERE auto_update = 0";
                    // The result is true when no document has auto_update = 0, which includes an
                    // empty table.
                    return SqlDatabase.getValue<int>(comm.ExecuteScalar()) == 0;
                }
            }
        }

        public void setAutoUpdateForGiven(List<long> idsToSet)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Every document is reset first, so documents missing from idsToSet end up with
                // auto-update off.
                comm.CommandText = "UPDATE Document SET auto_update = 0;";
                comm.ExecuteNonQuery();

                if (idsToSet == null || idsToSet.Count == 0)
                    return;

                StringBuilder str = new StringBuilder("IN (");
                foreach (long id in idsToSet)
                    str.AppendFormat(" {0},", id);
                // The trailing comma is dropped; for ids 3 and 7 the clause becomes "IN ( 3, 7)".
                str.Remove(str.Length - 1, 1);
                str.Append(")");
                comm.CommandText = string.Format("UPDATE Document SET auto_update = 1 WHERE id {0}", str.ToString());
                comm.ExecuteNonQuery();
            }
        }

        public bool exists(long id)
        {
            IDbCommand comm = SqlDocDb.Instance.getCommand();
            comm.CommandText = "SELECT Count(id) From Document WHERE id = :id";
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));

            // A document counts as existing only when exactly one row matches.
            return SqlDatabase.getValue<int>(comm.ExecuteScalar()) == 1;
        }

        public void delete(long id)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand(true))
            {
                comm.CommandText = "DELETE FROM Document WHERE id = :id";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));

                comm.ExecuteNonQuery();

                Log.Verbose(null, "Removing syn info of document id = {0}", id);

                // The same command and :id parameter are reused to remove the document's sync
                // rows.
                comm.CommandText = "DELETE FROM Syn_Item WHERE id_item = :id;";
                comm.ExecuteNonQuery();

                // remove the drm key if any
                if (Config.Instance.IsActivated)
                    DocumentKey.delete(id);
            }
        }

        #endregion

        internal static List<DocumentInfo> getList(IDbCommand comm)
        {
            return getList(comm, false);
        }

        /// <summary>
        /// loadVerStats is passed to each SqlDocumentInfo, so the query must supply the statistics
        /// columns when it is true. The caller disposes the command.
        /// </summary>
        internal static List<DocumentInfo> getList(IDbCommand comm, bool loadVerStats)
        {
            var list = new List<DocumentInfo>();
            using (IDataReader reader = comm.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(new SqlDocumentInfo(reader, loadVerStats));
                }

                return list;
            }
        }
    }
}
