using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// One tab of a TabHostView: its title with TextPadding around it, in SelectedTabColor while
/// IsSelected, else in UnselectedTabColor.
/// </summary>
public class TabItem : Label
{
    public static readonly BindableProperty TextPaddingProperty =
        BindableProperty.Create(nameof(TextPadding), typeof(Thickness), typeof(TabItem), default(Thickness),
            propertyChanged: (bindable, _, value) => ((TabItem)bindable).Padding = (Thickness)value);

    public static readonly BindableProperty SelectedTabColorProperty =
        BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabItem), null, propertyChanged: (bindable, _, _) => ((TabItem)bindable).UpdateColor());

    public static readonly BindableProperty UnselectedTabColorProperty =
        BindableProperty.Create(nameof(UnselectedTabColor), typeof(Color), typeof(TabItem), null, propertyChanged: (bindable, _, _) => ((TabItem)bindable).UpdateColor());

    public static readonly BindableProperty IsSelectedProperty =
        BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabItem), false, propertyChanged: (bindable, _, _) => ((TabItem)bindable).UpdateColor());

    public Thickness TextPadding
    {
        get => (Thickness)GetValue(TextPaddingProperty);
        set => SetValue(TextPaddingProperty, value);
    }

    public Color SelectedTabColor
    {
        get => (Color)GetValue(SelectedTabColorProperty);
        set => SetValue(SelectedTabColorProperty, value);
    }

    public Color UnselectedTabColor
    {
        get => (Color)GetValue(UnselectedTabColorProperty);
        set => SetValue(UnselectedTabColorProperty, value);
    }

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    private void UpdateColor() => TextColor = IsSelected ? SelectedTabColor : UnselectedTabColor;
}
