/*
 * Loads every Plugin_Permission row for one plugin id into SqlPluginPermissionInfo objects,
 * returning an empty list when the plugin has none.
 */
using System.Collections.Generic;
using System.Data;

using Mono.Data.Sqlite;

using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    class SqlPermissionMapping : IPermissionMapping
    {
        #region IPermissionMapping Members

        public List<PluginPermissionInfo> getPluginPermissions(long pluginId)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                List<PluginPermissionInfo> list = new List<PluginPermissionInfo>();
                // The return happens inside both using blocks, so the reader and the command are
                // disposed before the caller receives the list.
                comm.CommandText = "SELECT * FROM Plugin_Permission WHERE id_plugin = :plugin";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":plugin", pluginId));
                using (IDataReader reader = comm.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new SqlPluginPermissionInfo(reader));
                    }
                    return list;
                }
            }
        }

        #endregion
    }
}
