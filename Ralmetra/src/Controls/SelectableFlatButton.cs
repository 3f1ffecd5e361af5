using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A flat button that is selected or not: selected it shows its background colour, unselected
/// UnSelectedBackgroundColor. The selection is two-way so a bound value follows it.
/// </summary>
public class SelectableFlatButton : FlatButton
{
    public static readonly BindableProperty IsSelectedProperty =
        BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(SelectableFlatButton), false, BindingMode.TwoWay);

    public static readonly BindableProperty UnSelectedBackgroundColorProperty =
        BindableProperty.Create(nameof(UnSelectedBackgroundColor), typeof(Color), typeof(SelectableFlatButton), null);

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public Color UnSelectedBackgroundColor
    {
        get => (Color)GetValue(UnSelectedBackgroundColorProperty);
        set => SetValue(UnSelectedBackgroundColorProperty, value);
    }
}
