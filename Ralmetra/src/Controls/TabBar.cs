using System.Collections;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A row of tabs, one for each item of ItemsSource labelled with the item's text; tapping a tab
/// runs ItemSelectedCommand with its item. The tab labels are set in FontFamily at FontSize, in
/// SelectedItemTextColor on the selected tab and UnSelectedItemTextColor on the others; Padding is
/// kept around the row and Spacing between the tabs.
/// </summary>
public class TabBar : View
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(TabBar), null);

    public static readonly BindableProperty ItemSelectedCommandProperty =
        BindableProperty.Create(nameof(ItemSelectedCommand), typeof(ICommand), typeof(TabBar), null);

    public static readonly BindableProperty FontFamilyProperty =
        BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(TabBar), null);

    public static readonly BindableProperty FontSizeProperty =
        BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TabBar), 14d);

    public static readonly BindableProperty PaddingProperty =
        BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(TabBar), default(Thickness));

    public static readonly BindableProperty SpacingProperty =
        BindableProperty.Create(nameof(Spacing), typeof(double), typeof(TabBar), 0d);

    public static readonly BindableProperty SelectedItemTextColorProperty =
        BindableProperty.Create(nameof(SelectedItemTextColor), typeof(Color), typeof(TabBar), Colors.Black);

    public static readonly BindableProperty UnSelectedItemTextColorProperty =
        BindableProperty.Create(nameof(UnSelectedItemTextColor), typeof(Color), typeof(TabBar), Colors.Gray);

    public IList ItemsSource
    {
        get => (IList)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public ICommand ItemSelectedCommand
    {
        get => (ICommand)GetValue(ItemSelectedCommandProperty);
        set => SetValue(ItemSelectedCommandProperty, value);
    }

    public string FontFamily
    {
        get => (string)GetValue(FontFamilyProperty);
        set => SetValue(FontFamilyProperty, value);
    }

    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    /// <summary>The labels' font: FontFamily at FontSize.</summary>
    public Microsoft.Maui.Font Font => Microsoft.Maui.Font.OfSize(FontFamily, FontSize);

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }

    public double Spacing
    {
        get => (double)GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    public Color SelectedItemTextColor
    {
        get => (Color)GetValue(SelectedItemTextColorProperty);
        set => SetValue(SelectedItemTextColorProperty, value);
    }

    public Color UnSelectedItemTextColor
    {
        get => (Color)GetValue(UnSelectedItemTextColorProperty);
        set => SetValue(UnSelectedItemTextColorProperty, value);
    }
}
