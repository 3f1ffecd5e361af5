/*
 * Maps one row of the Dll table to a DllInfo and writes it back with save, keyed by plugin id. The
 * reader constructor reads the current row; the empty one leaves the fields for the caller to set
 * before save.
 */
using System;
using System.Data;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    class SqlDllInfo : DllInfo
    {
        internal SqlDllInfo()
        {
        }

        internal SqlDllInfo(IDataReader reader)
        {
            PluginId = SqlDatabase.getValue<long>(reader, "id_plugin");
            File = SqlDatabase.getValue<String>(reader, "file");
            TempFile = SqlDatabase.getValue<String>(reader, "temp_file");
            // Only a stored 1 reads as true; 0 or any other number reads as false.
            Delete = SqlDatabase.getValue<int>(reader, "to_del") == 1;
        }

        public override void save()
        {
            using (IDbCommand command = SqlDocDb.Instance.getCommand())
            {
                // REPLACE overwrites any existing row with the same key. to_del is written from
                // the Delete flag, so a replaced row keeps its deletion mark.
                command.CommandText = @"REPLACE INTO Dll(id_plugin, file, temp_file, to_del)
                                 VALUES(:plugin, :file, :temp, :todel);";
                command.Parameters.Add(SqlDocDb.Instance.getParameter(":plugin", PluginId));
                command.Parameters.Add(SqlDocDb.Instance.getParameter(":file", File));
                command.Parameters.Add(SqlDocDb.Instance.getParameter(":temp", TempFile));
                // Writes the flag as 1 or 0, so loading the row after save gives the same Delete
                // value.
                command.Parameters.Add(SqlDocDb.Instance.getParameter(":todel", Delete ? 1 : 0));
                command.ExecuteNonQuery();
            }
        }
    }
}
