using System;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A table-of-contents style list (chapters, bookmarks, quotes, search results) whose platform
/// handler draws the rows itself; tapping a row runs TapItemCommand with the row's item.
/// UseLightStyle tells the handler the rows stand on a light background (day and sepia modes).
/// </summary>
public class ViewerListView : ListView
{
    public static readonly BindableProperty TapItemCommandProperty =
        BindableProperty.Create(nameof(TapItemCommand), typeof(ICommand), typeof(ViewerListView), null);

    public static readonly BindableProperty UseLightStyleProperty =
        BindableProperty.Create(nameof(UseLightStyle), typeof(bool), typeof(ViewerListView), true);

    public bool UseLightStyle
    {
        get => (bool)GetValue(UseLightStyleProperty);
        set => SetValue(UseLightStyleProperty, value);
    }

    public ICommand TapItemCommand
    {
        get => (ICommand)GetValue(TapItemCommandProperty);
        set => SetValue(TapItemCommandProperty, value);
    }

    /// <summary>Asks the list to show its next page (a page key of an e-ink reader).</summary>
    public event EventHandler PageDownRequested;

    /// <summary>Asks the list to show its previous page.</summary>
    public event EventHandler PageUpRequested;
}
