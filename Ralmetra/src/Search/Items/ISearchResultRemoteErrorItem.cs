/*
 * The error alternative of ISearchService results, carrying message text and button text.
 */
using System.ComponentModel;

namespace Ralmetra.Search.Items;

public interface ISearchResultRemoteErrorItem : ISearchItem, INotifyPropertyChanged
{
    string MessageText
    {
        get;
    }

    string ButtonText
    {
        get;
    }
}
