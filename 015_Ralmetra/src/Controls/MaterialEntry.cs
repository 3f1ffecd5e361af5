using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A text field drawn in the material way: the colours of its placeholder while active, of its
/// cursor indicator, text highlight and underline (active and not), and whether its hint floats
/// above the text. The platform's handler draws them.
/// </summary>
public class MaterialEntry : Entry
{
    public static readonly BindableProperty ActivePlaceholderColorProperty =
        BindableProperty.Create(nameof(ActivePlaceholderColor), typeof(Color), typeof(MaterialEntry));

    public static readonly BindableProperty IndicatorColorProperty =
        BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(MaterialEntry));

    public static readonly BindableProperty TextHighlightColorProperty =
        BindableProperty.Create(nameof(TextHighlightColor), typeof(Color), typeof(MaterialEntry));

    public static readonly BindableProperty ActiveUnderlineColorProperty =
        BindableProperty.Create(nameof(ActiveUnderlineColor), typeof(Color), typeof(MaterialEntry));

    public static readonly BindableProperty DefaultUnderlineColorProperty =
        BindableProperty.Create(nameof(DefaultUnderlineColor), typeof(Color), typeof(MaterialEntry));

    public static readonly BindableProperty FloatingHintEnabledProperty =
        BindableProperty.Create(nameof(FloatingHintEnabled), typeof(bool), typeof(MaterialEntry), true);

    public Color ActivePlaceholderColor
    {
        get => (Color)GetValue(ActivePlaceholderColorProperty);
        set => SetValue(ActivePlaceholderColorProperty, value);
    }

    public Color IndicatorColor
    {
        get => (Color)GetValue(IndicatorColorProperty);
        set => SetValue(IndicatorColorProperty, value);
    }

    public Color TextHighlightColor
    {
        get => (Color)GetValue(TextHighlightColorProperty);
        set => SetValue(TextHighlightColorProperty, value);
    }

    public Color ActiveUnderlineColor
    {
        get => (Color)GetValue(ActiveUnderlineColorProperty);
        set => SetValue(ActiveUnderlineColorProperty, value);
    }

    public Color DefaultUnderlineColor
    {
        get => (Color)GetValue(DefaultUnderlineColorProperty);
        set => SetValue(DefaultUnderlineColorProperty, value);
    }

    public bool FloatingHintEnabled
    {
        get => (bool)GetValue(FloatingHintEnabledProperty);
        set => SetValue(FloatingHintEnabledProperty, value);
    }
}
