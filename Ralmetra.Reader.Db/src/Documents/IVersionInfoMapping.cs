/*
 * Declares access to document version records: fetch by record id or by document id plus version
 * number, the latest version, indexing and content counts, deletion and marking up to date.
 * Notepad exposes one distinguished version record.
 */
using System.Collections.Generic;

namespace Ralmetra.Reader.Db.Documents {
	internal interface IVersionInfoMapping {
		VersionInfo Notepad {
			get;
		}

		VersionInfo getById(long id);
		VersionInfo getById(long id, Retrieval retrieval);
		VersionInfo getLatestVersion(long docId);
		VersionInfo getVersionInfo(long docId, long version);
		bool exists(long docId, long version);

		List<VersionInfo> getNonIndexed();
		List<VersionInfo> getNoContentVersions();
		int getNonIndexedCount();
		int getNeverAccessedCount(long? categoryId);
		bool delete(VersionInfo ver);
		bool delete(long id, long docId);
		void setUpToDate();

		void RemoveAllUnlimited();
	}
}
