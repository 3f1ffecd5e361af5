using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// An image that the platform loads through its image cache at ImageWidthRequest x
/// ImageHeightRequest (device units; 0 = the view's size), cropped to a circle when IsCircleCrop,
/// over the drawable BackgroundResource while loading.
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
