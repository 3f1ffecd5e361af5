using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A button with rounded corners (Radius, in device units: Left, Top, Right and Bottom are the
/// top-left, top-right, bottom-right and bottom-left corners) whose text is shown in capitals
/// unless UseAllCaps is off; the platform handler draws its background.
/// </summary>
public class SegmentButton : Button
{
    public static readonly BindableProperty RadiusProperty =
        BindableProperty.Create(nameof(Radius), typeof(Microsoft.Maui.Thickness), typeof(SegmentButton), default(Microsoft.Maui.Thickness),
            propertyChanged: (b, _, v) => ((SegmentButton)b).CornerRadius = (int)((Microsoft.Maui.Thickness)v).Left);

    public static readonly BindableProperty UseAllCapsProperty =
        BindableProperty.Create(nameof(UseAllCaps), typeof(bool), typeof(SegmentButton), true,
            propertyChanged: (b, _, v) => ((SegmentButton)b).TextTransform = (bool)v ? Microsoft.Maui.TextTransform.Uppercase : Microsoft.Maui.TextTransform.None);

    public SegmentButton()
    {
        TextTransform = Microsoft.Maui.TextTransform.Uppercase;
    }

    public Microsoft.Maui.Thickness Radius
    {
        get => (Microsoft.Maui.Thickness)GetValue(RadiusProperty);
        set => SetValue(RadiusProperty, value);
    }

    public bool UseAllCaps
    {
        get => (bool)GetValue(UseAllCapsProperty);
        set => SetValue(UseAllCapsProperty, value);
    }
}
