using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A dashboard card with a picture behind its content: BackgroundSource names the drawable that
/// the platform draws clipped to the card's corners (none: the background color shows).
/// </summary>
public class Panel : RawPanel
{
    public static readonly BindableProperty BackgroundSourceProperty =
        BindableProperty.Create(nameof(BackgroundSource), typeof(string), typeof(Panel), null);

    public string BackgroundSource
    {
        get => (string)GetValue(BackgroundSourceProperty);
        set => SetValue(BackgroundSourceProperty, value);
    }
}
