using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// The image whose dominant colour an element's background gradient is made of
/// (effects:GradientBackgroundEffect.ImageUrl); the platform's effect draws the gradient.
/// </summary>
public static class GradientBackgroundEffect
{
    public static readonly BindableProperty ImageUrlProperty =
        BindableProperty.CreateAttached("ImageUrl", typeof(ImageSource), typeof(GradientBackgroundEffect), null);

    public static ImageSource GetImageUrl(BindableObject view) => (ImageSource)view.GetValue(ImageUrlProperty);
    public static void SetImageUrl(BindableObject view, ImageSource value) => view.SetValue(ImageUrlProperty, value);
}
