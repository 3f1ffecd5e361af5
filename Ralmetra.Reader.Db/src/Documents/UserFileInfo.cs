using System;
using System.Collections.Generic;
using Ralmetra.Reader.Db.Sql.Documents;

namespace Ralmetra.Reader.Db.Documents
{
    /// <summary>
    /// Represents a single file of user. It is a file that was uploaded to a plugin so that it can be
    /// analyzed.
    /// </summary>
    public abstract class UserFileInfo : DocObject
    {
        #region Mapping

        /// <summary>
        /// Mapping.
        /// </summary>
        static readonly IUserFileMapping mapping = new SqlUserFileMapping();

        /// <summary>
        /// Deletes a file with the given id.
        /// </summary>
        public static void delete(long id)
        {
            // Removes a single row by id; deleteByPluginId removes all rows of one plugin.
            mapping.delete(id);
        }

	    /// <summary>
	    /// Deletes all files of the given plugin.
	    /// </summary>
	    public static void deleteByPluginId(long pluginId)
	    {
			// Removes every file row that belongs to the plugin, whatever its name.
			mapping.deleteByPluginId(pluginId);
	    }

	    /// <summary>
        /// Returns a user file by its id.
        /// </summary>
        public static UserFileInfo getById(long id)
        {
            return mapping.getById(id);
        }

        /// <summary>
        /// Returns a user file for the given plugin.
        /// </summary>
        public static UserFileInfo getByPluginFile(long pluginId, String filename)
        {
            // A plugin id together with a file name identifies one file, so this returns a single
            // entry rather than a list.
            return mapping.getByPluginFile(pluginId, filename);
        }

        /// <summary>
        /// Returns all user files for the given plugin.
        /// </summary>
        public static List<UserFileInfo> getByPlugin(long pluginId)
        {
            return mapping.getByPlugin(pluginId);
        }

        /// <summary>
        /// Returns all user files with the given name.
        /// </summary>
        public static List<UserFileInfo> getByFileName(string file)
        {
            // Matches on name only, so files of the same name uploaded to different plugins all
            // come back.
            return mapping.getByFileName(file);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the DB id.
        /// </summary>
        public virtual long Id { get; set; }

        /// <summary>
        /// Gets/sets the plugin id.
        /// </summary>
        public virtual long PluginId { get; set; }

        /// <summary>
        /// Gets/sets the filename.
        /// </summary>
        public virtual string FileName { get; set; }

        /// <summary>
        /// Gets/sets the date of last modification.
        /// </summary>
        public virtual DateTime LastModified { get; set; }

        #endregion
    }
}
