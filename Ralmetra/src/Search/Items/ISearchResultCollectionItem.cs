/*
 * Describes a grouped result with a title, a count, display text and a UI id. The remote author,
 * cycle, lector and publisher items extend it.
 */
using System.ComponentModel;
using Ralmetra.Controls.Effects;

namespace Ralmetra.Search.Items
{
    public interface ISearchResultCollectionItem : ISearchItem, INotifyPropertyChanged
    {
        string Title { get; }
        int Count { get; }
        string DisplayText { get; }
        UiId Id { get; }
    }
}
