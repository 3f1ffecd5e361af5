using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// The corner radii of an element's background (effects:RoundedCornersEffect.CornerRadius); the
/// platform's rounded-corners effect reads them and clips the background.
/// </summary>
public static class RoundedCornersEffect
{
    public static readonly BindableProperty CornerRadiusProperty =
        BindableProperty.CreateAttached("CornerRadius", typeof(Thickness), typeof(RoundedCornersEffect), default(Thickness));

    public static Thickness GetCornerRadius(BindableObject view) => (Thickness)view.GetValue(CornerRadiusProperty);

    public static void SetCornerRadius(BindableObject view, Thickness value) => view.SetValue(CornerRadiusProperty, value);
}
