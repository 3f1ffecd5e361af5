using Prism.Mvvm;

namespace Ralmetra.Search.Items
{
    /// <summary>
    /// Opens the catalogue's own search page for the phrase.
    /// </summary>
    public class SearchResultSearchInCatalogueItem : BindableBase, ISearchResultSearchInCatalogueItem
    {
        public SearchResultSearchInCatalogueItem(string title, string url)
        {
            Title = title;
            Url = url;
        }

        public string Title { get; }
        public string Url { get; }
    }
}
