using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A button that shows only an image: ImageSource is the image it shows.
/// </summary>
public class ImageButton : Microsoft.Maui.Controls.ImageButton
{
    public static readonly BindableProperty ImageSourceProperty =
        BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ImageButton), null,
            propertyChanged: (b, _, v) => ((ImageButton)b).Source = (ImageSource)v);

    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }
}
