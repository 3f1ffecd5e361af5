/*
 * Maps a User_File row, which ties a file name to a plugin id along with its last modification
 * time, to a UserFileInfo and writes it back.
 */
using System.Data;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    internal class SqlUserFileInfo : UserFileInfo
    {
        internal SqlUserFileInfo()
        {
        }

        internal SqlUserFileInfo(IDataReader reader)
        {
            Id = SqlDatabase.getValue<long>(reader, "id");
            PluginId = SqlDatabase.getValue<long>(reader, "id_plugin");
            FileName = SqlDatabase.getValue<string>(reader, "file");
            LastModified = SqlDatabase.getValue<System.DateTime>(reader, "last_modified");
        }

        public override void save()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // REPLACE INTO inserts the row, or first deletes any existing row that conflicts
                // on a unique constraint, so save() needs no separate insert and update paths.
                comm.CommandText = @"REPLACE INTO User_File(id, id_plugin, file, last_modified)
                                 VALUES (:id, :plugin, :file, :modified);";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":plugin", PluginId));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":file", FileName));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":modified", LastModified));

                comm.ExecuteNonQuery();
            }
        }
    }
}
