/*
 * Looks up and deletes User_File rows by id, plugin id or file name, turning each result row into
 * a SqlUserFileInfo. Single-row lookups return null when nothing matches. List lookups go through
 * getList and return an empty list in that case.
 */
using System.Collections.Generic;
using System.Data;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    internal class SqlUserFileMapping : IUserFileMapping
    {
        #region IUserFileMapping Members

        public void delete(long id)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"DELETE FROM User_File WHERE id = :id;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));

                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every file row of the plugin in one statement.
        /// </summary>
        public void deleteByPluginId(long pluginId)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"DELETE FROM User_File WHERE id_plugin = :id;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", pluginId));

                comm.ExecuteNonQuery();
            }
        }

        public UserFileInfo getById(long id)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT * FROM User_File WHERE id = :id;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));

                // SingleRow asks the provider for at most one row; null is returned when the id is
                // absent.
                using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (!reader.Read())
                    {
                        return null;
                    }

                    return new SqlUserFileInfo(reader);
                }
            }
        }

        public UserFileInfo getByPluginFile(long pluginId, string filename)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT * FROM User_File WHERE id_plugin = :id AND file = :file;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", pluginId));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":file", filename));

                // If several rows share the plugin and file name, only the first row the reader
                // yields is returned.
                using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (!reader.Read())
                    {
                        return null;
                    }

                    return new SqlUserFileInfo(reader);
                }
            }
        }

        public List<UserFileInfo> getByPlugin(long pluginId)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT * FROM User_File WHERE id_plugin = :plugin;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":plugin", pluginId));

                return getList(comm);
            }
        }

        public List<UserFileInfo> getByFileName(string file)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT * FROM User_File WHERE file = :file;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":file", file));

                return getList(comm);
            }
        }

        #endregion

        /// <summary>
        /// Reads all rows into a list while the reader is open, so callers receive a complete list
        /// after the command is disposed.
        /// </summary>
        private List<UserFileInfo> getList(IDbCommand comm)
        {
            var ret = new List<UserFileInfo>();
            using (IDataReader reader = comm.ExecuteReader())
            {
                while (reader.Read())
                {
                    ret.Add(new SqlUserFileInfo(reader));
                }

                return ret;
            }
        }
    }
}
