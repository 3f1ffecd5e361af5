using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A dashboard panel: a frame whose background is the picture of the drawable named by
/// BackgroundSource (clipped to the frame's corners) and whose shadow spreads ShadowSpread device
/// units around it.
/// </summary>
public class Panel : RawPanel
{
    public static readonly BindableProperty BackgroundSourceProperty =
        BindableProperty.Create(nameof(BackgroundSource), typeof(string), typeof(Panel), null);

    public static readonly BindableProperty ShadowSpreadProperty =
        BindableProperty.Create(nameof(ShadowSpread), typeof(double), typeof(Panel), 0d);

    public string BackgroundSource
    {
        get => (string)GetValue(BackgroundSourceProperty);
        set => SetValue(BackgroundSourceProperty, value);
    }

    public double ShadowSpread
    {
        get => (double)GetValue(ShadowSpreadProperty);
        set => SetValue(ShadowSpreadProperty, value);
    }
}
