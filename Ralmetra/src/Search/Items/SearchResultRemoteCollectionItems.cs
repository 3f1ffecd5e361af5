using System;
using Ralmetra.Controls.Effects;
using Ralmetra.Core.Api3.Search;
using Prism.Mvvm;

namespace Ralmetra.Search.Items
{
    /// <summary>
    /// A catalogue collection found by the search (an author's, cycle's, publisher's or lector's
    /// books); DisplayText shows its name with the number of books.
    /// </summary>
    public abstract class SearchResultRemoteCollectionItem : BindableBase, ISearchResultCollectionItem
    {
        protected SearchResultRemoteCollectionItem(string title, int count, UiId id)
        {
            Title = title;
            Count = count;
            Id = id;
        }

        public string Title { get; }
        public int Count { get; }
        public string DisplayText => $"{Title} ({Count})";
        public UiId Id { get; }
    }

    public class SearchResultRemoteAuthorCollectionItem : SearchResultRemoteCollectionItem, ISearchResultRemoteAuthorCollectionItem
    {
        public SearchResultRemoteAuthorCollectionItem(AuthorItem item)
            : base((item ?? throw new ArgumentNullException(nameof(item))).Author, item.BookCount, UiId.AuthorCollectionItem)
        {
            AuthorItem = item;
        }

        public AuthorItem AuthorItem { get; }
        public long RemoteId => AuthorItem.Id;
    }

    public class SearchResultRemoteCycleCollectionItem : SearchResultRemoteCollectionItem, ISearchResultRemoteCycleCollectionItem
    {
        public SearchResultRemoteCycleCollectionItem(CycleItem item)
            : base((item ?? throw new ArgumentNullException(nameof(item))).Cycle, item.BookCount, UiId.CycleCollectionItem)
        {
            CycleItem = item;
        }

        public CycleItem CycleItem { get; }
        public long RemoteId => CycleItem.Id;
    }

    public class SearchResultRemotePublisherCollectionItem : SearchResultRemoteCollectionItem, ISearchResultRemotePublisherCollectionItem
    {
        public SearchResultRemotePublisherCollectionItem(PublisherItem item)
            : base((item ?? throw new ArgumentNullException(nameof(item))).Publisher, item.BookCount, UiId.PublisherCollectionItem)
        {
            PublisherItem = item;
        }

        public PublisherItem PublisherItem { get; }
        public long RemoteId => PublisherItem.Id;
    }

    public class SearchResultRemoteLectorCollectionItem : SearchResultRemoteCollectionItem, ISearchResultRemoteLectorCollectionItem
    {
        public SearchResultRemoteLectorCollectionItem(LectorItem item)
            : base((item ?? throw new ArgumentNullException(nameof(item))).Lector, item.BookCount, UiId.LectorCollectionItem)
        {
            LectorItem = item;
        }

        public LectorItem LectorItem { get; }
        public long RemoteId => LectorItem.Id;
    }
}
