using Ralmetra.Controls.Effects;
using Prism.Mvvm;

namespace Ralmetra.Search.Items
{
    /// <summary>
    /// The row under a kind of results that opens all of them: Text is what it shows, Header the
    /// kind's name that the details show over them.
    /// </summary>
    public abstract class SearchResultSeeMoreItem : BindableBase, ISearchResultSeeMoreItem
    {
        protected SearchResultSeeMoreItem(string header, string searchText, string text)
        {
            Header = header;
            SearchText = searchText;
            Text = text;
        }

        public string Header { get; }
        public string SearchText { get; }
        public string Text { get; }
        public abstract UiId Id { get; }
    }
}
