/*
 * Selectable item with change notification; the value, icon source and icon size are Option
 * values, so an absent value is explicit rather than null.
 */
using Optional;
using System.ComponentModel;

namespace Ralmetra.Controls;

public interface ISelectableItem : INotifyPropertyChanged
{
    string Title { get; }
    bool IsSelected { get; set; }
    bool IsLast { get; }
    Option<T> GetValue<T>();
    Option<string> IconSource { get; }
    Option<int> IconSize { get; }
}
