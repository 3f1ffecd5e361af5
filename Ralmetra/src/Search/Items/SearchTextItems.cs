using Ralmetra.Mobile.Db.Search.Models;
using Prism.Mvvm;

namespace Ralmetra.Search.Items
{
    /// <summary>
    /// A row of the search list that shows one text.
    /// </summary>
    public abstract class SearchTextItem : BindableBase, ISearchTextItem
    {
        private string _text;

        protected SearchTextItem(string text)
        {
            _text = text;
        }

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }
    }

    public class RecentlySearchedHeaderItem : SearchTextItem, IRecentlySearchedHeaderItem
    {
        public RecentlySearchedHeaderItem(string text) : base(text)
        {
        }
    }

    /// <summary>
    /// A phrase searched before; its text is the phrase.
    /// </summary>
    public class RecentlySearchedItem : SearchTextItem, IRecentlySearchedItem
    {
        public RecentlySearchedItem(IRecentSearchPhrase recentSearchPhrase) : base(recentSearchPhrase.Phrase)
        {
            RecentSearchPhrase = recentSearchPhrase;
        }

        public IRecentSearchPhrase RecentSearchPhrase { get; }
    }

    public class RecentlySearchedFooterItem : SearchTextItem, IRecentlySearchedFooterItem
    {
        public RecentlySearchedFooterItem(string text) : base(text)
        {
        }
    }

    /// <summary>
    /// The name of a kind of results (books, authors...) over them.
    /// </summary>
    public class SearchResultGroupHeaderItem : SearchTextItem, ISearchResultGroupHeaderItem
    {
        public SearchResultGroupHeaderItem(string text) : base(text)
        {
        }
    }

    /// <summary>
    /// The line between two kinds of results.
    /// </summary>
    public class SearchResultSeparatorItem : ISearchResultSeparatorItem
    {
    }
}
