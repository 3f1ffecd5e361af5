using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A list whose rows swipe aside to show an extra action; tapping that action runs
/// ExtendedSideCommand with the row's item.
/// </summary>
public class SwappableListView : ViewerListView
{
    public static readonly BindableProperty ExtendedSideCommandProperty =
        BindableProperty.Create(nameof(ExtendedSideCommand), typeof(ICommand), typeof(SwappableListView), null);

    public ICommand ExtendedSideCommand
    {
        get => (ICommand)GetValue(ExtendedSideCommandProperty);
        set => SetValue(ExtendedSideCommandProperty, value);
    }
}
