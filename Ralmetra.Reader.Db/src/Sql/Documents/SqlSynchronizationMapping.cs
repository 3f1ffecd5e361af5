/*
 * Returns the Synchronization row with the highest id as a SqlSynchronizationInfo, whose
 * constructor also loads its Syn_Item entries; returns null when the table is empty.
 */
using System.Data;

using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    /// <summary>
    /// Obsługa informacji synchronizacji
    /// </summary>
    class SqlSynchronizationMapping : ISynchronizationMapping
    {
        #region Methods

        public SynchronizationInfo getLastSyncInfo()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // The highest id is taken as the most recent synchronization; LIMIT 1 reads at
                // most one row.
                comm.CommandText = @"SELECT * FROM Synchronization ORDER BY id DESC LIMIT 1";

                using (IDataReader reader = comm.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }

                    return new SqlSynchronizationInfo(reader);
                }
            }
        }

        #endregion Methods
    }
}
