/*
 * Declares the shelf store: lookup by id or name, creation, the four built-in shelves, and listing
 * and removal of custom shelves. Modified and setUpToDate, with a list of string ids and a time,
 * handle sync. The last members map collection ids to document ids and document ids to collection
 * ids.
 */
using System;
using System.Collections.Generic;

namespace Ralmetra.Reader.Db.UserItems {
	public interface IBookShelfMapping {
		List<IBookShelf> AllCustom { get; }

		void clearLocallyRemoved();
		List<IBookShelf> getAllShelves(Ralmetra.Reader.Db.Documents.VersionInfo vi);

		IBookShelf getById(long id);
		IBookShelf getByName(string name);
		IBookShelf create(string name);

		List<IBookShelf> Modified { get; }
		void setUpToDate(List<string> ids, DateTime now);
		void deleteAllCustom();

		IBookShelf TopRated { get; }
		IBookShelf Trash { get; }
		IBookShelf Clipboard { get; }
		IBookShelf RecentlyDownloaded { get; }

		IEnumerable<long> GetAllDocumentIdsInCollection(long collectionId);

		IDictionary<long, IEnumerable<long>> GetAllDocumentIdsByCollections();
	    IDictionary<long, IEnumerable<long>> GetAllCollectionIdsByDocuments();
    }
}
