using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A text entry in the material style: its placeholder floats above the text as a hint (while
/// FloatingHintEnabled), an underline runs below it, and ErrorText shows under the underline while
/// ShowError. The colors are read by the platform handler.
/// </summary>
public class MaterialEntry : Entry
{
    public static readonly BindableProperty ErrorTextProperty =
        BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(MaterialEntry), null);

    public static readonly BindableProperty ShowErrorProperty =
        BindableProperty.Create(nameof(ShowError), typeof(bool), typeof(MaterialEntry), false);

    public static readonly BindableProperty FloatingHintEnabledProperty =
        BindableProperty.Create(nameof(FloatingHintEnabled), typeof(bool), typeof(MaterialEntry), true);

    public static readonly BindableProperty ActivePlaceholderColorProperty =
        BindableProperty.Create(nameof(ActivePlaceholderColor), typeof(Color), typeof(MaterialEntry), null);

    public static readonly BindableProperty IndicatorColorProperty =
        BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(MaterialEntry), null);

    public static readonly BindableProperty TextHighlightColorProperty =
        BindableProperty.Create(nameof(TextHighlightColor), typeof(Color), typeof(MaterialEntry), null);

    public static readonly BindableProperty ActiveUnderlineColorProperty =
        BindableProperty.Create(nameof(ActiveUnderlineColor), typeof(Color), typeof(MaterialEntry), null);

    public static readonly BindableProperty DefaultUnderlineColorProperty =
        BindableProperty.Create(nameof(DefaultUnderlineColor), typeof(Color), typeof(MaterialEntry), null);

    public string ErrorText
    {
        get => (string)GetValue(ErrorTextProperty);
        set => SetValue(ErrorTextProperty, value);
    }

    public bool ShowError
    {
        get => (bool)GetValue(ShowErrorProperty);
        set => SetValue(ShowErrorProperty, value);
    }

    public bool FloatingHintEnabled
    {
        get => (bool)GetValue(FloatingHintEnabledProperty);
        set => SetValue(FloatingHintEnabledProperty, value);
    }

    /// <summary>
    /// The floating hint's color while the entry has focus.
    /// </summary>
    public Color ActivePlaceholderColor
    {
        get => (Color)GetValue(ActivePlaceholderColorProperty);
        set => SetValue(ActivePlaceholderColorProperty, value);
    }

    /// <summary>
    /// The cursor's and the selection handles' color.
    /// </summary>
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
}
