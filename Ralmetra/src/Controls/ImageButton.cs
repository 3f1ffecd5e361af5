using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A button that shows only an image: ImageSource is the image it shows, drawn in TintColor
/// where one is set (the platform handler applies the tint). While disabled it is dimmed, unless
/// DisablingChangesColor is off; with DisableRippleEffect a tap shows no ripple.
/// </summary>
public class ImageButton : Microsoft.Maui.Controls.ImageButton
{
    public static readonly BindableProperty ImageSourceProperty =
        BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ImageButton), null,
            propertyChanged: (b, _, v) => ((ImageButton)b).Source = (ImageSource)v);

    public static readonly BindableProperty TintColorProperty =
        BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(ImageButton), null);

    public static readonly BindableProperty DisablingChangesColorProperty =
        BindableProperty.Create(nameof(DisablingChangesColor), typeof(bool), typeof(ImageButton), true);

    public static readonly BindableProperty DisableRippleEffectProperty =
        BindableProperty.Create(nameof(DisableRippleEffect), typeof(bool), typeof(ImageButton), false);

    public bool DisablingChangesColor
    {
        get => (bool)GetValue(DisablingChangesColorProperty);
        set => SetValue(DisablingChangesColorProperty, value);
    }

    public bool DisableRippleEffect
    {
        get => (bool)GetValue(DisableRippleEffectProperty);
        set => SetValue(DisableRippleEffectProperty, value);
    }

    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public Color TintColor
    {
        get => (Color)GetValue(TintColorProperty);
        set => SetValue(TintColorProperty, value);
    }
}
