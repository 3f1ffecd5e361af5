using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A view whose content runs Command (with CommandParameter) when tapped.
/// </summary>
public class TappableView : BaseTappableView
{
    /// <summary>When set, a tap shows no ripple (the Android head leaves the rounded ripple background off).</summary>
    public static readonly BindableProperty DisableRippleEffectProperty =
        BindableProperty.Create(nameof(DisableRippleEffect), typeof(bool), typeof(TappableView), false);

    public bool DisableRippleEffect
    {
        get => (bool)GetValue(DisableRippleEffectProperty);
        set => SetValue(DisableRippleEffectProperty, value);
    }
}
