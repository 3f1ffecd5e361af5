using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A tabbed page whose tabs sit in a bar at the bottom (the Android head's BottomTabBarPageRenderer
/// draws it). Besides the tabbed page's bar colours it keeps the title colour of the selected tab, and
/// tells when the user taps the tab that is already selected.
/// </summary>
public class BottomTabBarPage : TabbedPage
{
    public static readonly BindableProperty BarSelectedTextColorProperty =
        BindableProperty.Create(nameof(BarSelectedTextColor), typeof(Color), typeof(BottomTabBarPage), null);

    public Color BarSelectedTextColor
    {
        get => (Color)GetValue(BarSelectedTextColorProperty);
        set => SetValue(BarSelectedTextColorProperty, value);
    }

    /// <summary>Raised when the selected tab is tapped again.</summary>
    public event EventHandler TabReselected;

    public virtual void OnTabReselected()
    {
        TabReselected?.Invoke(this, EventArgs.Empty);
    }
}
