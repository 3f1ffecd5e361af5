using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Optional;

namespace Ralmetra.Controls;

/// <summary>
/// A text button. VisibleText is its text while ShowText is on; with ShowText off it shows no text
/// (a busy indicator stands over it). DisabledBackgroundColor, when Some, is the background the
/// platform handler draws while the button is disabled, and DisabledTextColor, when set, the colour
/// of its text then.
/// </summary>
public class SimpleButton : SegmentButton
{
    public static readonly BindableProperty VisibleTextProperty =
        BindableProperty.Create(nameof(VisibleText), typeof(string), typeof(SimpleButton), null,
            propertyChanged: (b, _, _) => ((SimpleButton)b).UpdateText());

    public static readonly BindableProperty ShowTextProperty =
        BindableProperty.Create(nameof(ShowText), typeof(bool), typeof(SimpleButton), true,
            propertyChanged: (b, _, _) => ((SimpleButton)b).UpdateText());

    public static readonly BindableProperty DisabledBackgroundColorProperty =
        BindableProperty.Create(nameof(DisabledBackgroundColor), typeof(Option<Color>), typeof(SimpleButton), Option.None<Color>());

    public static readonly BindableProperty DisabledTextColorProperty =
        BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(SimpleButton), null);

    public Color DisabledTextColor
    {
        get => (Color)GetValue(DisabledTextColorProperty);
        set => SetValue(DisabledTextColorProperty, value);
    }

    public string VisibleText
    {
        get => (string)GetValue(VisibleTextProperty);
        set => SetValue(VisibleTextProperty, value);
    }

    public bool ShowText
    {
        get => (bool)GetValue(ShowTextProperty);
        set => SetValue(ShowTextProperty, value);
    }

    public Option<Color> DisabledBackgroundColor
    {
        get => (Option<Color>)GetValue(DisabledBackgroundColorProperty);
        set => SetValue(DisabledBackgroundColorProperty, value);
    }

    private void UpdateText()
    {
        if (VisibleText != null)
        {
            Text = ShowText ? VisibleText : string.Empty;
        }
    }
}
