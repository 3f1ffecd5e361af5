using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A view whose content runs Command (with CommandParameter) when tapped.
/// </summary>
public class TappableView : ContentView
{
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TappableView), null);

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TappableView), null);

    /// <summary>When set, a tap shows no ripple (the Android head leaves the rounded ripple background off).</summary>
    public static readonly BindableProperty DisableRippleEffectProperty =
        BindableProperty.Create(nameof(DisableRippleEffect), typeof(bool), typeof(TappableView), false);

    public TappableView()
    {
        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(CommandParameter), source: this));
        GestureRecognizers.Add(tap);
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public bool DisableRippleEffect
    {
        get => (bool)GetValue(DisableRippleEffectProperty);
        set => SetValue(DisableRippleEffectProperty, value);
    }
}
