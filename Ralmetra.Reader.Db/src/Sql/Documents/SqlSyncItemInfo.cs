/*
 * Maps one row of the Syn_Item table to a SyncItemInfo object and writes it back. The row-reading
 * constructor copies each column into the inherited properties. It turns the integer item_type and
 * status columns into their enums, and turns a DB NULL error into a null ErrorMessage. save()
 * chooses UPDATE or INSERT from Id, where -1 marks an object not yet stored. After an insert it
 * reads the new key back, so later saves update the same row.
 */
using System;
using System.Data;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    internal class SqlSyncItemInfo : SyncItemInfo
    {
        internal SqlSyncItemInfo()
        {
        }

        internal SqlSyncItemInfo(IDataReader row)
        {
            Id = SqlDatabase.getValue<int>(row, "id");
            SynchronizationId = SqlDatabase.getValue<int>(row, "id_syn");
            ItemId = SqlDatabase.getValue<int>(row, "id_item");
            ItemType = (SyncItemType)SqlDatabase.getValue<int>(row, "item_type");
            Status = (SyncItemStatus)SqlDatabase.getValue<int>(row, "status");
            CurrentVersion = SqlDatabase.getValue<long>(row, "version_curr");
            // version_prev may be NULL, so it is read as a nullable value instead of being forced
            // to a number.
            PreviousVersion = SqlDatabase.getValueNullable<long>(row, "version_prev");
            DownloadSize = SqlDatabase.getValue<int>(row, "download_size");
            ErrorMessage = row["error"] != DBNull.Value ? (string)row["error"] : null;
        }

        public override void save()
        {
            /*
             * Syn_Item
             * id; id_syn; id_item; item_type; status; version_curr; version_prev; download_size; error
             */
            using (var comm = SqlDocDb.Instance.getCommand(true))
            {
                // An Id of -1 means the row has never been saved; any other value is taken as an
                // existing key.
                if (Id != -1)
                {
                    comm.CommandText = @"UPDATE Syn_Item SET
                                     id_syn = :idSyn, id_item = :idItem,
                                     item_type = :type, status = :status, version_curr = :curr,
                                     version_prev = :prev, download_size = :size, error = :err
                                     WHERE id = :id;";
                    // :id is bound only on the UPDATE path, because the INSERT text has no :id
                    // placeholder.
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
                }
                else
                {
                    comm.CommandText = @"INSERT INTO Syn_Item
                             (id_syn, id_item, item_type, status, version_curr, version_prev, download_size, error)
                              VALUES
                              (:idSyn, :idItem, :type, :status, :curr, :prev, :size, :err);";
                }

                // These bindings serve both statements. The id lookup after an insert reuses them,
                // so they must stay bound until that lookup has run.
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":idSyn", SynchronizationId));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":idItem", ItemId));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":type", (int)ItemType));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":status", (int)Status));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":curr", CurrentVersion));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":prev", PreviousVersion));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":size", DownloadSize));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":err", ErrorMessage));

                comm.ExecuteNonQuery();

                if (Id == -1)
                {
                    // The new key is found again by the synchronization id, item id and item type
                    // bound above. If more than one row matches, ExecuteScalar yields the id from
                    // the first row returned.
                    comm.CommandText = @"SELECT id FROM Syn_Item
                                     WHERE id_syn = :idSyn AND :idItem = id_item AND :type = item_type;";
                    Id = SqlDatabase.getValue<int>(comm.ExecuteScalar());
                }

                // Clearing comes only after the optional lookup, because that query still needs
                // the :idSyn, :idItem and :type values attached.
                comm.Parameters.Clear();
            }
        }
    }
}
