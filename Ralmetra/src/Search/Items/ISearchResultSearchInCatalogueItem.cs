/*
 * A result item holding a title and a URL for searching in the catalogue.
 */
using System.ComponentModel;

namespace Ralmetra.Search.Items
{
    public interface ISearchResultSearchInCatalogueItem : ISearchItem, INotifyPropertyChanged
    {
        string Title { get; }
        string Url { get; }
    }
}
