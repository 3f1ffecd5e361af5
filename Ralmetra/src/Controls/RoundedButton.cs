using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A round-cornered button with a shadow of ShadowColor and an icon named by IconSource (a
/// drawable's file name); setting the icon also sets the button's ImageSource to that file.
/// </summary>
public class RoundedButton : Button
{
    public static readonly BindableProperty ShadowColorProperty =
        BindableProperty.Create(nameof(ShadowColor), typeof(Color), typeof(RoundedButton), null);

    public static readonly BindableProperty IconSourceProperty =
        BindableProperty.Create(nameof(IconSource), typeof(string), typeof(RoundedButton), null,
            propertyChanged: (bindable, _, newValue) =>
                ((RoundedButton)bindable).ImageSource = newValue is string file ? ImageSource.FromFile(file) : null);

    public Color ShadowColor
    {
        get => (Color)GetValue(ShadowColorProperty);
        set => SetValue(ShadowColorProperty, value);
    }

    public string IconSource
    {
        get => (string)GetValue(IconSourceProperty);
        set => SetValue(IconSourceProperty, value);
    }
}
