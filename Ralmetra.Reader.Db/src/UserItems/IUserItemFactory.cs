/*
 * Single access point for user items. It creates underscores, quotes and bookmarks bound to a
 * version, notes from a guid, and shelves either blank or from an id, name and order. It also
 * exposes the four built-in shelves and the store for each item kind.
 */
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.UserItems {
	public interface IUserItemFactory {
		IUnderscore CreateUnderscore(VersionInfo ver, string guid);
		IQuote CreateQuote(VersionInfo docVer, string guid);
		INote CreateNote(string guid);
		IBookmark CreateBookmark(VersionInfo docVer, string guid);
		IBookShelf CreateBookShelf();

		IBookShelf Clipboard { get; }
		IBookShelf TopRated { get; }
		IBookShelf RecentlyDownloaded { get; }
		IBookShelf Trash { get; }
		IQuoteMapping Quotes { get; }
		IBookmarkMapping Bookmarks { get; }
		IUnderscoreMapping Underscores { get; }
		IBookShelfMapping Bookshelves { get; }
		INoteMapping Notes { get;  }
		IDocumentLinkedItemMapping DocumentLinkedItems { get; }

		IBookShelf CreateBookShelf(long id, string name, int order);
	}
}
