/*
 * Built-in shelves numbered 1 to 4, so the default 0 names no shelf.
 */
namespace Ralmetra.Reader.Db.UserItems {
	public enum DefaultBookShelves {
		TOP_RATED = 1,
		DOWNLOADED = 2,
		CLIPBOARD = 3,
		TRASH = 4
	}
}
