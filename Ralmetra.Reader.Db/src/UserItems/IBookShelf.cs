/*
 * Describes a shelf of document versions that is also a sync item. Members add or remove one
 * version or all versions of a document, test membership by document, version or version id, and
 * move the shelf among other shelves. Others rename it while keeping the last synced name, save it
 * and save an ordering of versions.
 */
using System.Collections.Generic;

using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.UserItems {
	public interface IBookShelf : ISynchronizableItem {
	    void addAllDocumentVersions (DocumentInfo doc);
		bool addDocument(VersionInfo ver);
		void clear(bool leaveManuals);
		bool Contains(DocumentInfo di);
		bool Contains(VersionInfo vi);
		bool Contains(long versionId);
		int Count { get; }
		bool delDocument(VersionInfo ver);
		long Id { get; }
		bool IsCustom { get; }
		bool IsFirst { get; }
		bool IsLast { get; }
		bool IsRenamed { get; }
		string LastSyncName { get; }
		void moveDown();
		void moveFirst();
		void moveLast();
		void moveUp();
		string Name { set; get; }
		int Order { get; }
		void save();
		void swapName(IBookShelf other);

        void SaveOrder(List<VersionInfo> versions);
	}
}
