using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>An on/off switch; the checked state is two-way so a flip reaches the bound value.</summary>
public class SwitchControl : View
{
    public static readonly BindableProperty CheckedProperty =
        BindableProperty.Create(nameof(Checked), typeof(bool), typeof(SwitchControl), false, BindingMode.TwoWay);

    public bool Checked
    {
        get => (bool)GetValue(CheckedProperty);
        set => SetValue(CheckedProperty, value);
    }
}
