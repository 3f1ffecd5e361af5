/*
 * Maps one row of the Plugin table to a PluginInfo object and writes it back. The row constructor
 * reads each column through SqlDatabase helpers. It turns a DBNull description or temp_update_file
 * into null, and a NULL last_update into DateTime.MinValue. PluginInterfaceName and Permissions do
 * not cache: they query the database on every read. Permissions merges the pending additions with
 * the stored permissions and drops anything listed in permissionsDeleted. save() rewrites the
 * whole Plugin row keyed by id and then calls the inherited updatePermissions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Ralmetra.Reader.Db.Documents;

using Mono.Data.Sqlite;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    /// <summary>
    /// Informacje plugina
    /// </summary>
    class SqlPluginInfo : PluginInfo
    {
        #region Ctors

        /// <summary>
        /// Tworzenie pustego pliku
        /// </summary>
        /// <param name="id">Id pliku</param>
        internal SqlPluginInfo(Int64 id, String name)
        {
            // Only Id and Name are assigned here; every other property is left untouched until the
            // caller sets it.
            this.Id = id;
            this.Name = name;
        }

        /// <summary>
        /// Tworzenie pliku z pobraniem parametrów
        /// </summary>
        /// <param name="row">Wiersz z danymi</param>
        internal SqlPluginInfo(IDataReader row)
        {
            this.Id = SqlDatabase.getValue<Int64>(row, "id");
            this.Name = (String)row["name"];
            // A null or DBNull value becomes null instead of reaching the String cast, which would
            // fail on DBNull.
            this.Description = (row["description"] != null && !row["description"].Equals(DBNull.Value)) ? (String)row["description"] : null;
            this.Provider = (String)row["provider"];
            this.Version = SqlDatabase.getValue<Int64>(row, "version");
            // The column is read as an integer and only exactly 1 counts as enabled, so 0, 2 or -1
            // all read as disabled.
            this.IsEnabled = SqlDatabase.getValue<Int32>(row, "enabled") == 1;
            this.LoadIndex = SqlDatabase.getValue<int>(row, "load_index");
            // The stored integer is cast straight to PluginUpdateState without a range check, so a
            // number with no matching member still produces an enum value.
            this.UpdateState = (PluginUpdateState)SqlDatabase.getValue<int>(row, "update_state");
            this.PluginType = SqlDatabase.getValue<int>(row, "type");
            this.AssemblyName = (String)row["assembly_name"];
            this.ClassName = (String)row["class_name"];
            // Same null handling as description: a NULL temp_update_file becomes null rather than
            // failing the cast.
            this.TempUpdateFile = (row["temp_update_file"] != null && !row["temp_update_file"].Equals(DBNull.Value)) ? (String)row["temp_update_file"] : null;
            // Callers never see a null LastUpdate; a NULL column reads as DateTime.MinValue, and
            // save() later writes that MinValue back rather than NULL.
            this.LastUpdate = SqlDatabase.getValueNullable<DateTime>(row, "last_update") ?? DateTime.MinValue;
            // MaxCoreVersion stays nullable, so a NULL column remains null here.
            this.MaxCoreVersion = SqlDatabase.getValueNullable<Int64>(row, "max_core_version");
        }

        #endregion Ctors

        #region SyncProperties

        /// <summary>
        /// Looks up interface_name in Plugin_Type by PluginType, not by Id, on every read. It
        /// throws a plain Exception when no row matches or the value is NULL.
        /// </summary>
        public override string PluginInterfaceName
        {
            get
            {
                using (IDbCommand comm = SqlDocDb.Instance.getCommand())
                {
                    comm.CommandText = @"SELECT interface_name
								 FROM Plugin_Type
								 WHERE id = :id;";

                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", PluginType));

                    Object val = comm.ExecuteScalar();
                    if (val == null || val.Equals(DBNull.Value))
                    {
                        throw new Exception("Unknown plugin type id = " + this.Id);
                    }

                    return (String)val;
                }
            }
        }

        /// <summary>
        /// Recomputed on every read: first the pending additions (keys of permissionsAdded), then
        /// the rows from getPluginPermissions(Id), each skipped when it is a key in
        /// permissionsDeleted. Example: added {A}, stored {B, C}, deleted {C} gives [A, B].
        /// </summary>
        public override PluginPermissionInfo[] Permissions
        {
            get
            {
                using (IDbCommand comm = SqlDocDb.Instance.getCommand())
                {
                    List<PluginPermissionInfo> dbPerm = PluginPermissionInfo.getPluginPermissions(Id);

                    List<PluginPermissionInfo> result = new List<PluginPermissionInfo>();
                    foreach (PluginPermissionInfo info in permissionsAdded.Keys)
                    {
                        if (!permissionsDeleted.ContainsKey(info))
                        {
                            result.Add(info);
                        }
                    }

                    foreach (PluginPermissionInfo info in dbPerm)
                    {
                        if (!permissionsDeleted.ContainsKey(info))
                        {
                            result.Add(info);
                        }
                    }

                    return result.ToArray();
                }
            }
        }

        #endregion SyncProperties

        #region Methods

        /// <summary>
        /// Removes every stored permission of this plugin in one statement, then empties both
        /// pending dictionaries. After that, Permissions reflects only the database, which now
        /// holds none for this plugin.
        /// </summary>
        public override void clearPermissions()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"DELETE FROM Plugin_Permission WHERE id_plugin = :plugin";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":plugin", Id));

                comm.ExecuteNonQuery();

                permissionsAdded.Clear();
                permissionsDeleted.Clear();
            }
        }

        /// <summary>
        /// For each entry of current that is a key in permissionsDeleted, deletes its
        /// Plugin_Permission row by the permission's own Id, reusing one command for all deletions.
        /// </summary>
        protected override void clearDeletedPermissions(List<PluginPermissionInfo> current)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"DELETE FROM Plugin_Permission WHERE id = :id;";
                foreach (PluginPermissionInfo dbInfo in current)
                {
                    if (permissionsDeleted.ContainsKey(dbInfo))
                    {
                        comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", dbInfo.Id));
                        comm.ExecuteNonQuery();

                        // The next matching entry adds a fresh :id parameter to the same command,
                        // so the previous one must be removed first.
                        comm.Parameters.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Zapisanie pluginu w bazie
        /// </summary>
        public override void save()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // REPLACE INTO swaps out any existing row with the same id for a new one. Every
                // listed column is therefore rewritten from the current properties, not merged
                // with stored values.
                comm.CommandText = @"REPLACE INTO Plugin
                             (id,
                              description,
                              name,
                              provider,
                              version,
                              enabled,
                              load_index,
                              last_update,
                              update_state,
                              assembly_name,
                              class_name,
                              temp_update_file,
                              type,
                              max_core_version)
                              VALUES
                              (:id,
                              :description,
                              :name,
                              :provider,
                              :version,
                              :enabled,
                              :loadindex,
                              :lastupdate,
                              :updatestate,
                              :assembly,
                              :class,
                              :temp,
                              :type,
                              :coremax);";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":name", Name));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":provider", Provider));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":description", Description));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":version", Version));
                // IsEnabled is bound as a bool, while the row constructor reads the column back as
                // an integer equal to 1.
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":enabled", IsEnabled));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":loadindex", LoadIndex));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":lastupdate", LastUpdate));
                // UpdateState is stored as its Int32 value, matching the cast back in the row
                // constructor.
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":updatestate", (Int32)UpdateState));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":assembly", AssemblyName));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":class", ClassName));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":temp", TempUpdateFile));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":type", PluginType));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":coremax", MaxCoreVersion));

                comm.ExecuteNonQuery();

                comm.Parameters.Clear();
                // Permission changes are handled only after the Plugin row itself has been
                // written.
                updatePermissions();
            }
        }

        #endregion Methods
    }
}
