using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A slider whose track behind the thumb's progress has its own colour (ProgressBackgroundColor);
/// the platform handler draws it.
/// </summary>
public class CustomSlider : Slider
{
    public static readonly BindableProperty ProgressBackgroundColorProperty =
        BindableProperty.Create(nameof(ProgressBackgroundColor), typeof(Color), typeof(CustomSlider), null);

    public Color ProgressBackgroundColor
    {
        get => (Color)GetValue(ProgressBackgroundColorProperty);
        set => SetValue(ProgressBackgroundColorProperty, value);
    }
}
