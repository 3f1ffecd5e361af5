using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A view whose content runs Command (with CommandParameter) when tapped. With BorderlessEffect the
/// platform's tap ripple is not bounded by the view.
/// </summary>
public abstract class BaseTappableView : ContentView
{
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(BaseTappableView), null);

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(BaseTappableView), null);

    public static readonly BindableProperty BorderlessEffectProperty =
        BindableProperty.Create(nameof(BorderlessEffect), typeof(bool), typeof(BaseTappableView), false);

    protected BaseTappableView()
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

    public bool BorderlessEffect
    {
        get => (bool)GetValue(BorderlessEffectProperty);
        set => SetValue(BorderlessEffectProperty, value);
    }
}
