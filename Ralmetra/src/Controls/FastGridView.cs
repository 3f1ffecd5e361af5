using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// The fast list laid out as a grid: as many columns of at least MinItemWidth as the width holds,
/// rows RowHeight high, with separators between cells when ShowSeparator; a tap runs TappedCommand.
/// With AutoLayout a cell keeps the width its layout gives it instead of MinItemWidth.
/// </summary>
public class FastGridView : FastListView, IFastGridView
{
    public static readonly BindableProperty MinItemWidthProperty =
        BindableProperty.Create(nameof(MinItemWidth), typeof(double), typeof(FastGridView), 100d);

    public static readonly BindableProperty RowHeightProperty =
        BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(FastGridView), 0);

    public static readonly BindableProperty TappedCommandProperty =
        BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(FastGridView), null);

    public static readonly BindableProperty ShowSeparatorProperty =
        BindableProperty.Create(nameof(ShowSeparator), typeof(bool), typeof(FastGridView), false);

    public static readonly BindableProperty AutoLayoutProperty =
        BindableProperty.Create(nameof(AutoLayout), typeof(bool), typeof(FastGridView), false);

    public bool AutoLayout
    {
        get => (bool)GetValue(AutoLayoutProperty);
        set => SetValue(AutoLayoutProperty, value);
    }

    public double MinItemWidth
    {
        get => (double)GetValue(MinItemWidthProperty);
        set => SetValue(MinItemWidthProperty, value);
    }

    public int RowHeight
    {
        get => (int)GetValue(RowHeightProperty);
        set => SetValue(RowHeightProperty, value);
    }

    public ICommand TappedCommand
    {
        get => (ICommand)GetValue(TappedCommandProperty);
        set => SetValue(TappedCommandProperty, value);
    }

    public bool ShowSeparator
    {
        get => (bool)GetValue(ShowSeparatorProperty);
        set => SetValue(ShowSeparatorProperty, value);
    }
}
