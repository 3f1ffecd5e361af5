/*
 * Declares clearing of locally removed items, deletion by string, and lookup by id with a bookmark
 * flag.
 */
namespace Ralmetra.Reader.Db.UserItems {
	public interface IDocumentLinkedItemMapping {
		void clearLocallyRemoved();
		void Delete(string p);
		IDocumentLinkedItem get(long id, bool isBookmark);
	}
}
