/*
 * Maps a row of Plugin_Permission to a PluginPermissionInfo and writes it back. An Id of -1 marks
 * a permission not yet stored. For such a permission, save() leaves out the id column so the
 * database supplies one, then reads the id back by matching permission type, level and plugin.
 * Level and Type are stored as their integer enum values. IsGranted is stored so that only 1 reads
 * back as granted.
 */
using System;
using System.Data;

using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    /// <summary>
    /// Klasa uprawnień pluginu
    /// </summary>
    class SqlPluginPermissionInfo : PluginPermissionInfo
    {
        #region Ctors

        /// <summary>
        /// Tworzenie pustego pliku
        /// </summary>
        internal SqlPluginPermissionInfo()
        {
        }

        /// <summary>
        /// Tworzenie pliku z pobraniem parametrów
        /// </summary>
        /// <param name="row">Wiersz z danymi</param>
        internal SqlPluginPermissionInfo(IDataReader row)
        {
            // The id column is read as Int32, while id_plugin is read as Int64.
            this.Id = SqlDatabase.getValue<Int32>(row, "id");
            this.Level = (PermissionLevel)SqlDatabase.getValue<Int32>(row, "level");
            this.Type = (PermissionType)SqlDatabase.getValue<Int32>(row, "permission_type");
            this.PluginId = SqlDatabase.getValue<Int64>(row, "id_plugin");
            // Only exactly 1 counts as granted; any other stored number reads as not granted.
            this.IsGranted = SqlDatabase.getValue<Int32>(row, "granted") == 1;
        }

        #endregion Ctors

        #region Methods

        /// <summary>
        /// Zapisanie permisji w bazie
        /// </summary>
        public override void save()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                // With a known Id, REPLACE keyed on that id overwrites the existing row.
                if (this.Id != -1)
                {
                    comm.CommandText = @"REPLACE INTO Plugin_Permission
                                 (id, level, permission_type, granted, id_plugin)
                                  VALUES
                                  (:id, :lvl, :type, :granted, :plugin);";

                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", this.Id));
                }
                else
                {
                    // The id column is left out, so the database assigns the new row's id.
                    comm.CommandText = @"REPLACE INTO Plugin_Permission
                                 (level, permission_type, granted, id_plugin)
                                  VALUES
                                  (:lvl, :type, :granted, :plugin);";
                }

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":lvl", (Int32)this.Level));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":type", (Int32)this.Type));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":plugin", this.PluginId));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":granted", this.IsGranted));

                comm.ExecuteNonQuery();

                // Cleared before updateIdFromDb, which opens its own command with its own
                // parameters.
                comm.Parameters.Clear();

                // Only a newly inserted permission needs its id fetched; a known Id is left as it
                // is.
                if (this.Id == -1)
                {
                    this.updateIdFromDb();
                }
            }
        }

        /// <summary>
        /// Pobranie id z bazy
        /// </summary>
        protected void updateIdFromDb()
        {
            // Finds the row by its permission_type, level and id_plugin, e.g. type 2, level 1,
            // plugin 7. If several rows match, ExecuteScalar returns the id from the first row.
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT id FROM Plugin_Permission WHERE permission_type = :t AND level = :l AND id_plugin = :p;";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":t", (Int32)this.Type));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":l", (Int32)this.Level));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":p", this.PluginId));

                this.Id = SqlDatabase.getValue<Int32>(comm.ExecuteScalar());
            }
        }
        #endregion Methods
    }
}
