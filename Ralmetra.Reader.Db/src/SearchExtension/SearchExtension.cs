/*
 * Exposes searches over book shelves and user items. Each static class forwards an argument object
 * to one SQL search engine created in a static field, giving a page of results and a total count
 * of matching entries. ShelfSearchArgument adds a shelf id to SearchArgument, and
 * UserItemSearchArgument carries paging, pattern, match mode, sort, item type and an optional
 * version filter.
 */
using System.Collections.Generic;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.Sql.SearchExtension;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.SearchExtension
{
    public class ShelfSearchArgument : SearchArgument
    {
        public ShelfSearchArgument() : base()
        {}

        public ShelfSearchArgument(SearchArgument arg) : base(arg)
        {}

        public long BookShelfId { get; set; }
    }

    public static class ShelfSearch
    {
        static IShelfSearch searchEngine = new SqlShelfSearch();

        public static List<IBookShelf> BookShelves(ShelfSearchArgument arg)
        {
            return searchEngine.BookShelves(arg);
        }

        public static int TotalMatchingShelves(ShelfSearchArgument arg)
        {
            return searchEngine.TotalMatchingShelves(arg);
        }
    }
}
namespace Ralmetra.Reader.Db.SearchExtension.UserItems
{
    public static class UserItemSearch
    {
        static readonly IUserItemSearch searchEngine = new SqlUserItemSearch();

		public static List<IUserItem> search(UserItemSearchArgument arg)
		{
			return searchEngine.search(arg);
		}

		public static int totalMatchingItems(UserItemSearchArgument arg)
		{
			return searchEngine.totalMatchingItems(arg);	
		}
    }

	public class UserItemSearchArgument
	{
	    public UserItemSearchArgument()
	    {
	        // By default the limit is -1 and the pattern is matched exactly; Offset starts at 0.
	        Limit = -1;
			Match = SearchMatch.EXACT;
	    }

	    public int Limit { get; set; }
		public int Offset { get; set; }
        public string Pattern { get; set; }
        public SearchMatch Match { get; set; }
        public UserItemSortOrder Sort { get; set; }
        public UserItemType Type { get; set; }
        public VersionInfo VersionFilter { get; set; }
	}
}
