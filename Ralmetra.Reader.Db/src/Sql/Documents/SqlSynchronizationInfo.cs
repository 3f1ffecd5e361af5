/*
 * Represents one row of the Synchronization table together with its Syn_Item entries. The
 * parameterless constructor inserts a new row stamped with the current time and reads its id back
 * by that date. The row constructor copies id and date, then loads every Syn_Item whose id_syn
 * matches. removeOldInfo trims Syn_Item down to SqlConfig.Instance.MaxSynStatsSaved entries,
 * removing the oldest synchronizations' items first. It then deletes Synchronization rows that no
 * item refers to any more.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Ralmetra.Reader.Db.Documents;

using Mono.Data.Sqlite;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    /// <summary>
    /// Informacje synchronizacji
    /// </summary>
    class SqlSynchronizationInfo : SynchronizationInfo
    {
        #region Ctors

        /// <summary>
        /// Tworzenie pierwszej informacji
        /// </summary>
        internal SqlSynchronizationInfo()
        {
            // Construction has a side effect: a Synchronization row is written to the database at
            // once.
            this.saveDateId();
        }

        /// <summary>
        /// Tworzenie informacji z pobraniem parametrów
        /// </summary>
        /// <param name="row">Wiersz z danymi</param>
        internal SqlSynchronizationInfo(IDataReader row)
        {
            this.Id = SqlDatabase.getValue<Int32>(row, "id");
            this.Date = SqlDatabase.getValue<DateTime>(row, "date");

            // Items are loaded right away, after Id is set, because the item query filters on that
            // Id.
            this.getItems();
        }

        #endregion Ctors

        #region Methods

        protected void getItems()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT * FROM Syn_Item
                                 WHERE id_syn = :id";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", this.Id));

                using (IDataReader reader = comm.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        this.Items.Add(new SqlSyncItemInfo(reader));
                    }
                }
            }
        }

        /// <summary>
        /// Zapisanie danych synchronizacji
        /// </summary>
        public override void save()
        {
        }

        /// <summary>
        /// Usunięcie starych odwołań do pozycji synchronizacji
        /// </summary>
        private void removeOldInfo()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand(true))
            {
                //Sprawdzanie liczby pozycji
                comm.CommandText = "SELECT Count(id) FROM Syn_Item;";

                Int32 count = SqlDatabase.getValue<Int32>(comm.ExecuteScalar());

                // At or below the limit nothing is removed, so later steps only run when at least
                // one item is in excess.
                if (count <= SqlConfig.Instance.MaxSynStatsSaved)
                {
                    return;
                }

                // Ordered by id_syn and then id, so the items of the oldest synchronization are
                // picked first.
                comm.CommandText = "SELECT id, id_syn FROM Syn_Item ORDER BY id_syn ASC, id ASC;";

                List<Int32> toDel = new List<Int32>();

                //Dodawanie pozycji do usunięcia
                using (IDataReader reader = comm.ExecuteReader())
                {
                    // Stops reading once the remaining count equals the limit. Example: count 105
                    // and limit 100 read five rows, so toDel holds five ids and 100 items remain.
                    // Because count exceeds the limit here, toDel is never empty.
                    while (reader.Read() && count - toDel.Count > SqlConfig.Instance.MaxSynStatsSaved)
                    {
                        Int32 id = SqlDatabase.getValue<Int32>(reader["id"]);
                        Int32 synId = SqlDatabase.getValue<Int32>(reader["id_syn"]);

                        toDel.Add(id);
                    }
                }

                // The same command is reused, so its CommandText is overwritten for the delete and
                // again for the next statement.
                this.deleteSynItems(toDel, comm);

                //Usuniecie wpisów synchronizacji bez odwołań
                comm.CommandText = @"DELETE FROM Synchronization
                                     WHERE id NOT IN (Select si.id_syn FROM Syn_Item si);";

                // Removes Synchronization rows whose id no longer appears as id_syn in any
                // Syn_Item.
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds the id list into the SQL text instead of binding parameters; Int32 values format
        /// as digits with an optional minus sign. Example: [4, 7, 9] gives "DELETE FROM Syn_Item
        /// WHERE id IN (4,7,9)".
        /// </summary>
        private void deleteSynItems(List<Int32> ids, IDbCommand comm)
        {
            StringBuilder query = new StringBuilder("DELETE FROM Syn_Item WHERE id IN (");
            query.Append(String.Join(",", ids));
            query.Append(")");

            comm.CommandText = query.ToString();
            comm.ExecuteNonQuery();
        }

        protected void saveDateId()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand(true))
            {
                comm.CommandText = @"INSERT INTO Synchronization (date)
                                 VALUES (:date)";

                // The date is set before binding, so the object and the inserted row hold the same
                // value.
                this.Date = DateTime.Now;

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":date", this.Date));

                comm.ExecuteNonQuery();

                // The :date parameter is still bound from the insert and is reused to find the new
                // row's id; if several rows share that date, ExecuteScalar returns the first one's
                // id.
                comm.CommandText = @"SELECT id FROM Synchronization
                                 WHERE date = :date";

                this.Id = SqlDatabase.getValue<Int32>(comm.ExecuteScalar());
            }
        }
        #endregion Methods
    }
}
