using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A FastImage drawn in one color (TintColor) while IsTintEnabled.
/// </summary>
public class TintedFastImage : FastImage
{
    public static readonly BindableProperty TintColorProperty =
        BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedFastImage), null);

    public static readonly BindableProperty IsTintEnabledProperty =
        BindableProperty.Create(nameof(IsTintEnabled), typeof(bool), typeof(TintedFastImage), true);

    public Color TintColor
    {
        get => (Color)GetValue(TintColorProperty);
        set => SetValue(TintColorProperty, value);
    }

    public bool IsTintEnabled
    {
        get => (bool)GetValue(IsTintEnabledProperty);
        set => SetValue(IsTintEnabledProperty, value);
    }
}
