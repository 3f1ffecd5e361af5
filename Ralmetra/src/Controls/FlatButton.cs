using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A flat button: a button whose title font is a font file (FontName, "file#family"), shown in
/// capitals or as written, with a shadow of the given elevation only when ShowShadow is set.
/// </summary>
public class FlatButton : Button
{
    public static readonly BindableProperty FontNameProperty =
        BindableProperty.Create(nameof(FontName), typeof(string), typeof(FlatButton), null);

    public static readonly BindableProperty UseAllCapsProperty =
        BindableProperty.Create(nameof(UseAllCaps), typeof(bool), typeof(FlatButton), false);

    public static readonly BindableProperty ShowShadowProperty =
        BindableProperty.Create(nameof(ShowShadow), typeof(bool), typeof(FlatButton), false);

    public static readonly BindableProperty ElevationProperty =
        BindableProperty.Create(nameof(Elevation), typeof(double), typeof(FlatButton), 0d);

    public string FontName
    {
        get => (string)GetValue(FontNameProperty);
        set => SetValue(FontNameProperty, value);
    }

    public bool UseAllCaps
    {
        get => (bool)GetValue(UseAllCapsProperty);
        set => SetValue(UseAllCapsProperty, value);
    }

    public bool ShowShadow
    {
        get => (bool)GetValue(ShowShadowProperty);
        set => SetValue(ShowShadowProperty, value);
    }

    public double Elevation
    {
        get => (double)GetValue(ElevationProperty);
        set => SetValue(ElevationProperty, value);
    }
}
