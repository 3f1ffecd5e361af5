/*
 * Names the screens the reader application can show, from library and catalogue lists to settings,
 * sync, login and reading views.
 */
namespace Ralmetra.Reader.ControlFlow {
    public enum ApplicationScreen {
		HOME,
		SEARCH_RESULTS,
		BOOK_LIST,
		PAPER_LIST,
		PAPER_ISSUE_LIST,
		APPLICATION_LIST,
		RECENTLY_USED,
		SHELVES,
		SHELF_ITEMS,
		SETTINGS,
		SYNCHRONIZATION,
		CATALOGUE,
		CATALOGUE_BOOKS,
		CATALOGUE_APPS,
		CATALOGUE_PAPERS,
		CATALOGUE_SEARCH_RESULTS,
		CATALOGUE_ITEM_DETAILS,
		CATALOGUE_GENRES_LIST,
		CATALOGUE_GENRE_ITEMS,
		CATALOGUE_ARCHIVE_ISSUE_LIST,
		CATALOGUE_ARCHIVE_ISSUE,
		WALL,
		EPUB,
		APPLICATION,
		PAPER,
		LOGIN,
		ACTIVATION,
		NOTEPAD,
		/// <summary>
		/// LIBRARY shares HOME's value, so the two names compare equal and a switch cannot have a
		/// case for both.
		/// </summary>
		LIBRARY = HOME
	}
}
