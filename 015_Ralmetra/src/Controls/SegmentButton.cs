using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A button with rounded corners (Radius, in device units) whose text is shown in capitals unless
/// UseAllCaps is off; the platform handler draws its background.
/// </summary>
public class SegmentButton : Button
{
    public static readonly BindableProperty RadiusProperty =
        BindableProperty.Create(nameof(Radius), typeof(double), typeof(SegmentButton), 0d,
            propertyChanged: (b, _, v) => ((SegmentButton)b).CornerRadius = (int)(double)v);

    public static readonly BindableProperty UseAllCapsProperty =
        BindableProperty.Create(nameof(UseAllCaps), typeof(bool), typeof(SegmentButton), true,
            propertyChanged: (b, _, v) => ((SegmentButton)b).TextTransform = (bool)v ? Microsoft.Maui.TextTransform.Uppercase : Microsoft.Maui.TextTransform.None);

    public SegmentButton()
    {
        TextTransform = Microsoft.Maui.TextTransform.Uppercase;
    }

    public double Radius
    {
        get => (double)GetValue(RadiusProperty);
        set => SetValue(RadiusProperty, value);
    }

    public bool UseAllCaps
    {
        get => (bool)GetValue(UseAllCapsProperty);
        set => SetValue(UseAllCapsProperty, value);
    }
}
