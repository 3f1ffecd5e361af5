/*
 * Reads and deletes Plugin table rows, building each result through SqlPluginInfo's row
 * constructor. load_index splits plugins into two groups: rows at or below 0 form the default set
 * and rows above 0 the custom set. deleteAllCustom removes only the custom set. Single-item
 * lookups return null when nothing matches; list lookups return an empty list. The private getList
 * runs the shared read loop for every list query.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Ralmetra.Reader.Db.Documents;

using Mono.Data.Sqlite;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    class SqlPluginMapping : IPluginMapping
    {
        #region SyncProperties

        /// <summary>
        /// Pliki pluginów zainstalowane przy instalacji
        /// </summary>
        public List<PluginInfo> DefaultPlugins
        {
            get
            {
                using (IDbCommand comm = SqlDocDb.Instance.getCommand())
                {
                    // Zero and negative load_index both count as default. Together with
                    // CustomPlugins this covers every row whose load_index is not NULL, since NULL
                    // satisfies neither comparison in SQL.
                    comm.CommandText = @"SELECT * FROM Plugin 
                                 WHERE load_index <= 0;";

                    return getList(comm);
                }
            }
        }

        /// <summary>
        /// Pliki pluginów dodane ręcznie przez usera
        /// </summary>
        public List<PluginInfo> CustomPlugins
        {
            get
            {
                using (IDbCommand comm = SqlDocDb.Instance.getCommand())
                {
                    comm.CommandText = @"SELECT * FROM Plugin 
                                 WHERE load_index > 0;";

                    return getList(comm);
                }
            }
        }
        #endregion SyncProperties

        #region Methods

        /// <summary>
        /// Pobranie pluginu z bazy
        /// </summary>
        /// <param name="id">Id pliku</param>
        /// <returns>Plik jeśli istnieje w bazie lub null jeśli brak</returns>
        public PluginInfo getById(Int64 id)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // SingleRow asks the reader for at most one row; a missing id yields null.
                comm.CommandText = @"SELECT * FROM Plugin 
                                WHERE id = :id;";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));

                using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    else
                    {
                        return new SqlPluginInfo(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Several rows may share a name, so all of them are returned, or an empty list when none
        /// match.
        /// </summary>
        public List<PluginInfo> getByName(String name)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT * FROM Plugin 
                                WHERE name = :name;";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":name", name));

                return getList(comm);
            }
        }

        public PluginInfo getByClassName(String cName)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // When several plugins share class_name, only the first row the query yields is
                // returned; without ORDER BY that row is not chosen by any column.
                comm.CommandText = @"SELECT * FROM Plugin 
                                WHERE class_name = :name;";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":name", cName));

                using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    else
                    {
                        return new SqlPluginInfo(reader);
                    }
                }
            }
        }

        public List<PluginInfo> getByType(Int32 type)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT * FROM Plugin 
                                 WHERE type = :t";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":t", type));

                return getList(comm);
            }
        }

        public List<PluginInfo> getPluginsInfo()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Sorted by load_index first and then by id, so (load_index, id) pairs (2,5),
                // (1,9), (1,3) come back as (1,3), (1,9), (2,5).
                comm.CommandText = @"SELECT * FROM Plugin 
                                 ORDER BY load_index ASC,
                                        id ASC;";

                return getList(comm);
            }
        }

        public void delPluginInfo(Int64 id)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Removes the Plugin row first, then runs three more statements with the same :id.
                // Its Dll rows are only flagged with to_del = 1, while its Plugin_Permission and
                // User_File rows are deleted.
                comm.CommandText = @"DELETE FROM Plugin
                                 WHERE id = :id";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));

                comm.ExecuteNonQuery();

                // The parameter collection is not cleared, so the :id bound above serves this and
                // the following statements.
                comm.CommandText = "UPDATE Dll SET to_del = 1 WHERE id_plugin = :id;";
                comm.ExecuteNonQuery();

                comm.CommandText = "DELETE FROM Plugin_Permission WHERE id_plugin = :id;";
                comm.ExecuteNonQuery();

                comm.CommandText = "DELETE FROM User_File WHERE id_plugin =:id;";
                comm.ExecuteNonQuery();
            }
        }

        public void deleteAllCustom()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // Removes every Plugin row with load_index above 0 in a single statement; no other
                // table is touched here.
                comm.CommandText = @"DELETE FROM Plugin 
                                 WHERE load_index > 0;";
                comm.ExecuteNonQuery();
            }
        }

        #endregion Methods

        /// <summary>
        /// Executes the caller's command and adds one SqlPluginInfo per row, in reader order. The
        /// reader is disposed here; the command stays owned and disposed by the caller.
        /// </summary>
        List<PluginInfo> getList(IDbCommand comm)
        {
            List<PluginInfo> result = new List<PluginInfo>();
            using (IDataReader reader = comm.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(new SqlPluginInfo(reader));
                }

                return result;
            }
        }
    }
}
