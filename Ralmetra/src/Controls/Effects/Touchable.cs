using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// The colour an element shows while touched (effects:Touchable.TouchableColor); the platform's
/// touchable effect draws it over the element's background.
/// </summary>
public static class Touchable
{
    public static readonly BindableProperty TouchableColorProperty =
        BindableProperty.CreateAttached("TouchableColor", typeof(Color), typeof(Touchable), null);

    public static Color GetTouchableColor(BindableObject view) => (Color)view.GetValue(TouchableColorProperty);
    public static void SetTouchableColor(BindableObject view, Color value) => view.SetValue(TouchableColorProperty, value);
}
