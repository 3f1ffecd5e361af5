using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// The player's position bar: Value runs in whole steps from Minimum to Maximum and follows the
/// thumb; SeekStartCommand runs as a drag starts and SeekEndCommand as it ends. While IsPrecise,
/// dragging farther from the bar moves the thumb more slowly. The track behind the thumb is drawn
/// in ProgressBackgroundColor, inside Padding.
/// </summary>
public class SeekBar : View
{
    public static readonly BindableProperty MinimumProperty =
        BindableProperty.Create(nameof(Minimum), typeof(int), typeof(SeekBar), 0);

    public static readonly BindableProperty MaximumProperty =
        BindableProperty.Create(nameof(Maximum), typeof(int), typeof(SeekBar), 1000);

    public static readonly BindableProperty ValueProperty =
        BindableProperty.Create(nameof(Value), typeof(int), typeof(SeekBar), 0, BindingMode.TwoWay);

    public static readonly BindableProperty IsPreciseProperty =
        BindableProperty.Create(nameof(IsPrecise), typeof(bool), typeof(SeekBar), false);

    public static readonly BindableProperty ProgressBackgroundColorProperty =
        BindableProperty.Create(nameof(ProgressBackgroundColor), typeof(Color), typeof(SeekBar), Colors.LightGray);

    public static readonly BindableProperty PaddingProperty =
        BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(SeekBar), default(Thickness));

    public static readonly BindableProperty SeekStartCommandProperty =
        BindableProperty.Create(nameof(SeekStartCommand), typeof(ICommand), typeof(SeekBar), null);

    public static readonly BindableProperty SeekEndCommandProperty =
        BindableProperty.Create(nameof(SeekEndCommand), typeof(ICommand), typeof(SeekBar), null);

    public int Minimum
    {
        get => (int)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public int Maximum
    {
        get => (int)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public int Value
    {
        get => (int)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public bool IsPrecise
    {
        get => (bool)GetValue(IsPreciseProperty);
        set => SetValue(IsPreciseProperty, value);
    }

    public Color ProgressBackgroundColor
    {
        get => (Color)GetValue(ProgressBackgroundColorProperty);
        set => SetValue(ProgressBackgroundColorProperty, value);
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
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
