using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A list view whose pull-to-refresh indicator is drawn in PullToRefreshIndicatorColor.
/// </summary>
public class ColoredListView : ExtendedListView
{
    public static readonly BindableProperty PullToRefreshIndicatorColorProperty =
        BindableProperty.Create(nameof(PullToRefreshIndicatorColor), typeof(Color), typeof(ColoredListView), Colors.Black);

    public Color PullToRefreshIndicatorColor
    {
        get => (Color)GetValue(PullToRefreshIndicatorColorProperty);
        set => SetValue(PullToRefreshIndicatorColorProperty, value);
    }
}
