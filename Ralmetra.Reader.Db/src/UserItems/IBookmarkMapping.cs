/*
 * Declares bookmark lookup by id, by guid or by name within a version, plus a name-existence check
 * and a default name for a version. Sync goes through Modified and two setUpToDate overloads, one
 * for a guid list and one for a single guid.
 */
using System.Collections.Generic;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.UserItems {
	public interface IBookmarkMapping {
		bool exists(VersionInfo ver, string name);
		IEnumerable<IBookmark> GetAll();
		IBookmark getByGuid(string guid);
		IBookmark getById(long id);
		string getDefaultBookmarkName(VersionInfo ver);
		IBookmark getVersionBookmarkByName(VersionInfo ver, string name);
		List<IBookmark> Modified { get; }
		void setUpToDate(List<string> goodGuids, System.DateTime now);
		void setUpToDate(string guid, System.DateTime now);
	}
}
