using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A FastImage drawn in one color (TintColor) while IsTintEnabled; the platform handler applies
/// the tint.
/// </summary>
public class TintedImage : FastImage
{
    public static readonly BindableProperty TintColorProperty =
        BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedImage), null);

    public static readonly BindableProperty IsTintEnabledProperty =
        BindableProperty.Create(nameof(IsTintEnabled), typeof(bool), typeof(TintedImage), true);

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

/// <summary>
/// The tinted image of the XAML pages (TintedImage under the name they use).
/// </summary>
public class TintedFastImage : TintedImage
{
}
