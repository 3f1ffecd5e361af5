using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// The fast list scrolled sideways; a tap on an item runs TappedCommand.
/// </summary>
public class FastHorizontalListView : FastListView, IFastHorizontalListView
{
    public static readonly BindableProperty TappedCommandProperty =
        BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(FastHorizontalListView), null);

    public ICommand TappedCommand
    {
        get => (ICommand)GetValue(TappedCommandProperty);
        set => SetValue(TappedCommandProperty, value);
    }
}
