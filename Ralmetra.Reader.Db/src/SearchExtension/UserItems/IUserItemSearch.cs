/*
 * Declares a search over user items that returns the matched items or, for the same argument,
 * their total count.
 */
using System.Collections.Generic;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.SearchExtension.UserItems {
	public interface IUserItemSearch {
		List<IUserItem> search(UserItemSearchArgument arg);

		int totalMatchingItems(UserItemSearchArgument arg);
	}
}
