/*
 * Holds one sort setting each for notes, quotes and bookmarks.
 */
namespace Ralmetra.Reader.Db.UserItems {
	public interface IUserItemSettings {
		UserItemSortInfo NotesSort { get; set; }
		UserItemSortInfo QuotesSort { get; set; }
        UserItemSortInfo BookmarksSort { get; set; }
	}
}
