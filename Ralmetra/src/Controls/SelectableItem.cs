using Optional;
using Prism.Mvvm;

namespace Ralmetra.Controls;

/// <summary>
/// A titled choice in a tab strip or option list, carrying its value; selecting it notifies the
/// bound control. It has no icon.
/// </summary>
public class SelectableItem<T> : BindableBase, ISelectableItem
{
    private bool _isSelected;

    public SelectableItem(T item, string title, bool isLast = false)
    {
        Item = item;
        Title = title;
        IsLast = isLast;
    }

    public T Item { get; }

    public string Title { get; }

    public bool IsLast { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public Option<TValue> GetValue<TValue>() => Item is TValue value ? value.Some() : Option.None<TValue>();

    public Option<string> IconSource => Option.None<string>();

    public Option<int> IconSize => Option.None<int>();
}
