/*
 * A search item whose text is settable and raises change notifications.
 */
using System.ComponentModel;

namespace Ralmetra.Search.Items
{
    public interface ISearchTextItem : ISearchItem, INotifyPropertyChanged
    {
        string Text { get; set; }
    }
}
