using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// An image that the platform loads through its image cache at ImageWidthRequest x
/// ImageHeightRequest (device units; 0 = the view's size), cropped to a circle when IsCircleCrop,
/// over the drawable BackgroundResource while loading. While the image loads it shows Placeholder,
/// and Error where it cannot be loaded.
/// </summary>
public class FastImage : Image
{
    public static readonly BindableProperty ImageWidthRequestProperty =
        BindableProperty.Create(nameof(ImageWidthRequest), typeof(double), typeof(FastImage), 0d);

    public static readonly BindableProperty ImageHeightRequestProperty =
        BindableProperty.Create(nameof(ImageHeightRequest), typeof(double), typeof(FastImage), 0d);

    public static readonly BindableProperty IsCircleCropProperty =
        BindableProperty.Create(nameof(IsCircleCrop), typeof(bool), typeof(FastImage), false);

    public static readonly BindableProperty BackgroundResourceProperty =
        BindableProperty.Create(nameof(BackgroundResource), typeof(string), typeof(FastImage), null);

    public static readonly BindableProperty PlaceholderProperty =
        BindableProperty.Create(nameof(Placeholder), typeof(ImageSource), typeof(FastImage), null);

    public static readonly BindableProperty ErrorProperty =
        BindableProperty.Create(nameof(Error), typeof(ImageSource), typeof(FastImage), null);

    public ImageSource Placeholder
    {
        get => (ImageSource)GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }

    public ImageSource Error
    {
        get => (ImageSource)GetValue(ErrorProperty);
        set => SetValue(ErrorProperty, value);
    }

    /// <summary>Space kept free around the picture inside the element (the platform handler insets it).</summary>
    public static readonly BindableProperty PaddingProperty =
        BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(FastImage), default(Thickness));

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }

    public double ImageWidthRequest
    {
        get => (double)GetValue(ImageWidthRequestProperty);
        set => SetValue(ImageWidthRequestProperty, value);
    }

    public double ImageHeightRequest
    {
        get => (double)GetValue(ImageHeightRequestProperty);
        set => SetValue(ImageHeightRequestProperty, value);
    }

    public bool IsCircleCrop
    {
        get => (bool)GetValue(IsCircleCropProperty);
        set => SetValue(IsCircleCropProperty, value);
    }

    public string BackgroundResource
    {
        get => (string)GetValue(BackgroundResourceProperty);
        set => SetValue(BackgroundResourceProperty, value);
    }
}
