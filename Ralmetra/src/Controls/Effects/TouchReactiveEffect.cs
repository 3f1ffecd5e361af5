using System.Linq;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// Asks the platform that the element shows the platform's touch feedback (ripple); the platform's effect of the same name does it.
/// </summary>
public class TouchReactiveEffect : RoutingEffect
{
    /// <summary>
    /// The colour the element shows while touched; setting it gives the element this effect.
    /// </summary>
    public static readonly BindableProperty TouchBackgroundColorProperty =
        BindableProperty.CreateAttached("TouchBackgroundColor", typeof(Microsoft.Maui.Graphics.Color), typeof(TouchReactiveEffect), null,
            propertyChanged: (bindable, _, _) =>
            {
                if (bindable is Element element && !element.Effects.OfType<TouchReactiveEffect>().Any())
                    element.Effects.Add(new TouchReactiveEffect());
            });

    public static Microsoft.Maui.Graphics.Color GetTouchBackgroundColor(BindableObject view) => (Microsoft.Maui.Graphics.Color)view.GetValue(TouchBackgroundColorProperty);

    public static void SetTouchBackgroundColor(BindableObject view, Microsoft.Maui.Graphics.Color value) => view.SetValue(TouchBackgroundColorProperty, value);
}
