/*
 * Declares lookup and deletion of user file records by record id, by owning plugin id, by plugin
 * plus file name, or by file name alone.
 */
using System.Collections.Generic;

namespace Ralmetra.Reader.Db.Documents {
	internal interface IUserFileMapping {
		void delete(long id);
		void deleteByPluginId(long pluginId);

		UserFileInfo getById(long id);
		UserFileInfo getByPluginFile(long pluginId, string filename);
		List<UserFileInfo> getByPlugin(long pluginId);

		List<UserFileInfo> getByFileName(string file);
	}
}
