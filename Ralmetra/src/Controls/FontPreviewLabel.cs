using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Ralmetra.Viewer.Font;

namespace Ralmetra.Controls;

/// <summary>
/// One line naming a reading font (ViewerFont's display name), written in that font itself at
/// FontSize in TextColor; with no font it is empty.
/// </summary>
public class FontPreviewLabel : View
{
    public static readonly BindableProperty ViewerFontProperty =
        BindableProperty.Create(nameof(ViewerFont), typeof(ViewerFont), typeof(FontPreviewLabel), null);

    public static readonly BindableProperty FontSizeProperty =
        BindableProperty.Create(nameof(FontSize), typeof(double), typeof(FontPreviewLabel), 14d);

    public static readonly BindableProperty TextColorProperty =
        BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(FontPreviewLabel), Colors.Black);

    public ViewerFont ViewerFont
    {
        get => (ViewerFont)GetValue(ViewerFontProperty);
        set => SetValue(ViewerFontProperty, value);
    }

    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }
}
