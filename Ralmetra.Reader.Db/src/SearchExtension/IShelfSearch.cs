/*
 * Declares a shelf search that takes one argument and returns the matching shelves or their total
 * count.
 */
using System.Collections.Generic;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.SearchExtension {
	public interface IShelfSearch {
		List<IBookShelf> BookShelves(ShelfSearchArgument arg);

		int TotalMatchingShelves(ShelfSearchArgument arg);
	}
}
