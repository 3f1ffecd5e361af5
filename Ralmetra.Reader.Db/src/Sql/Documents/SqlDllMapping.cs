/*
 * Reads and deletes rows of the Dll table, which ties DLL files to plugins, using commands from
 * SqlDocDb.Instance with named parameters. The single-row lookups build one SqlDllInfo from the
 * first matching row. The list properties share getList, which turns every row of a query into
 * SqlDllInfo objects. Each member opens and disposes its own command, so no state is kept between
 * calls.
 */
using System.Data;
using System.Collections.Generic;
using Mono.Data.Sqlite;

using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    class SqlDllMapping : IDllInfoMapping
    {
        #region IDllMapping Members

        public void delete(DllInfo info)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Rows are matched on both plugin id and file name, so a file with the same name
                // registered under another plugin is left untouched.
                comm.CommandText = "DELETE FROM Dll WHERE id_plugin = :plugin AND file = :file;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":plugin", info.PluginId));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":file", info.File));
                comm.ExecuteNonQuery();
            }
        }

        public bool isRegisteredDll(string dllFile)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // A hit needs a Dll row whose plugin has load_index above zero. The given name may
                // match either the Dll file or the plugin's assembly name, and a plugin with
                // load_index 0 never counts.
                comm.CommandText = @"SELECT id_plugin
                                 FROM Plugin p, Dll d
                                 WHERE d.id_plugin = p.id AND p.load_index > 0 AND
                                       (d.file = :file OR p.assembly_name = :file);";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":file", dllFile));

                using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow))
                {
                    // Only whether a first row exists matters; the selected id is never read.
                    if (!reader.Read())
                        return false;

                    return true;
                }
            }
        }

        public DllInfo getPluginDll(long pluginId, string file)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = "SELECT * FROM Dll WHERE id_plugin = :plugin AND file = :file;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":plugin", pluginId));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":file", file));

                using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow))
                {
                    // When no row matches, the result is null rather than an exception.
                    if (!reader.Read())
                        return null;

                    return new SqlDllInfo(reader);
                }
            }
        }

        public List<DllInfo> UpdatedDlls
        {
            get
            {
                using (IDbCommand comm = SqlDocDb.Instance.getCommand())
                {
                    // Both NULL and empty temp_file values are excluded, so only rows that carry a
                    // pending temporary file are returned.
                    comm.CommandText = "SELECT * FROM Dll WHERE temp_file IS NOT NULL AND temp_file <> '';";
                    return getList(comm);
                }
            }
        }

        public List<DllInfo> ToDelete
        {
            get
            {
                using (IDbCommand comm = SqlDocDb.Instance.getCommand())
                {
                    comm.CommandText = "SELECT * FROM Dll WHERE to_del = 1;";
                    return getList(comm);
                }
            }
        }

        /// <summary>
        /// The caller sets the query and disposes the command. The reader is closed here once the
        /// list is fully built, and an empty result gives an empty list.
        /// </summary>
        private List<DllInfo> getList(IDbCommand comm)
        {
            var list = new List<DllInfo>();
            using (IDataReader reader = comm.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(new SqlDllInfo(reader));
                }

                return list;
            }
        }

        #endregion
    }
}
