using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A slider whose track behind the thumb's progress has its own colour (ProgressBackgroundColor),
/// its progress Color and Padding around the track; the platform handler draws it. While IsPrecise,
/// dragging farther from the bar moves the thumb more slowly; SeekStartCommand runs as a drag
/// starts and SeekEndCommand as it ends.
/// </summary>
public class CustomSlider : Slider
{
    public static readonly BindableProperty ProgressBackgroundColorProperty =
        BindableProperty.Create(nameof(ProgressBackgroundColor), typeof(Color), typeof(CustomSlider), null);

    public static readonly BindableProperty ColorProperty =
        BindableProperty.Create(nameof(Color), typeof(Color), typeof(CustomSlider), null);

    public static readonly BindableProperty PaddingProperty =
        BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(CustomSlider), default(Thickness));

    public static readonly BindableProperty IsPreciseProperty =
        BindableProperty.Create(nameof(IsPrecise), typeof(bool), typeof(CustomSlider), false);

    public static readonly BindableProperty SeekStartCommandProperty =
        BindableProperty.Create(nameof(SeekStartCommand), typeof(ICommand), typeof(CustomSlider), null);

    public static readonly BindableProperty SeekEndCommandProperty =
        BindableProperty.Create(nameof(SeekEndCommand), typeof(ICommand), typeof(CustomSlider), null);

    public Color ProgressBackgroundColor
    {
        get => (Color)GetValue(ProgressBackgroundColorProperty);
        set => SetValue(ProgressBackgroundColorProperty, value);
    }

    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }

    public bool IsPrecise
    {
        get => (bool)GetValue(IsPreciseProperty);
        set => SetValue(IsPreciseProperty, value);
    }

    public ICommand SeekStartCommand
    {
        get => (ICommand)GetValue(SeekStartCommandProperty);
        set => SetValue(SeekStartCommandProperty, value);
    }

    public ICommand SeekEndCommand
    {
        get => (ICommand)GetValue(SeekEndCommandProperty);
        set => SetValue(SeekEndCommandProperty, value);
    }
}
