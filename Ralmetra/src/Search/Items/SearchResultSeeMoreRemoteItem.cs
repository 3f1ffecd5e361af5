using Ralmetra.Controls.Effects;
using Ralmetra.Core.Api3.Common;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Search.Items
{
    /// <summary>
    /// The see-more row of one kind of remote results; tapping it opens all results of that kind.
    /// </summary>
    public class SearchResultSeeMoreRemoteItem : SearchResultSeeMoreItem, ISearchResultSeeMoreRemoteItem
    {
        public SearchResultSeeMoreRemoteItem(string header, string searchText, ItemType itemType, int count)
            : base(header, searchText, $"{StringResources.Search_SeeMore} ({count})")
        {
            ItemType = itemType;
            Count = count;
        }

        public int Count { get; }
        public ItemType ItemType { get; }

        public override UiId Id => ItemType switch
        {
            ItemType.Book => UiId.BookResultSeeMore,
            ItemType.Author => UiId.AuthorResultSeeMore,
            ItemType.Publisher => UiId.PublisherResultSeeMore,
            ItemType.Cycle => UiId.CycleResultSeeMore,
            _ => UiId.LectorResultSeeMore
        };
    }
}
