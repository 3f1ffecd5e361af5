using Ralmetra.Controls.Effects;
using Ralmetra.Core.Api3.Common;
using Prism.Mvvm;

namespace Ralmetra.Search.Items
{
    /// <summary>
    /// The header of one kind of remote results; tapping it opens all results of that kind.
    /// </summary>
    public class SearchResultSeeMoreRemoteItem : BindableBase, ISearchResultSeeMoreRemoteItem
    {
        public SearchResultSeeMoreRemoteItem(string header, string searchText, ItemType itemType, int count)
        {
            Header = header;
            SearchText = searchText;
            ItemType = itemType;
            Count = count;
        }

        public string Header { get; }
        public string SearchText { get; }
        public int Count { get; }
        public ItemType ItemType { get; }

        public UiId Id => ItemType switch
        {
            ItemType.Book => UiId.BookResultSeeMore,
            ItemType.Author => UiId.AuthorResultSeeMore,
            ItemType.Publisher => UiId.PublisherResultSeeMore,
            ItemType.Cycle => UiId.CycleResultSeeMore,
            _ => UiId.LectorResultSeeMore
        };
    }
}
