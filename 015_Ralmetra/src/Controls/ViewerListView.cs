using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A table-of-contents style list (chapters, bookmarks, quotes, search results) whose platform
/// handler draws the rows itself; tapping a row runs TapItemCommand with the row's item.
/// </summary>
public class ViewerListView : ListView
{
    public static readonly BindableProperty TapItemCommandProperty =
        BindableProperty.Create(nameof(TapItemCommand), typeof(ICommand), typeof(ViewerListView), null);

    public ICommand TapItemCommand
    {
        get => (ICommand)GetValue(TapItemCommandProperty);
        set => SetValue(TapItemCommandProperty, value);
    }
}
