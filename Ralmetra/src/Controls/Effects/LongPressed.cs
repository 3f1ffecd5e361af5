using System;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// An element's press commands (effects:LongPressed.LongPressCommand, ShortPressCommand, with
/// CommandParameter); the platform's long-press effect runs the first on a long press and the
/// second on a short one.
/// </summary>
public static class LongPressed
{
    public static readonly BindableProperty LongPressCommandProperty =
        BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(LongPressed), null);

    public static readonly BindableProperty ShortPressCommandProperty =
        BindableProperty.CreateAttached("ShortPressCommand", typeof(ICommand), typeof(LongPressed), null);

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressed), null);

    public static ICommand GetLongPressCommand(BindableObject view) => (ICommand)view.GetValue(LongPressCommandProperty);
    public static void SetLongPressCommand(BindableObject view, ICommand value) => view.SetValue(LongPressCommandProperty, value);
    public static ICommand GetShortPressCommand(BindableObject view) => (ICommand)view.GetValue(ShortPressCommandProperty);
    public static void SetShortPressCommand(BindableObject view, ICommand value) => view.SetValue(ShortPressCommandProperty, value);
    public static object GetCommandParameter(BindableObject view) => view.GetValue(CommandParameterProperty);
    public static void SetCommandParameter(BindableObject view, object value) => view.SetValue(CommandParameterProperty, value);

    /// <summary>Runs the element's long-press command with its parameter, when the command can run.</summary>
    public static void ExecuteLongPressCommand(Element element) => Execute(element, LongPressCommandProperty);

    /// <summary>Runs the element's short-press command with its parameter, when the command can run.</summary>
    public static void ExecuteShortPressCommand(Element element) => Execute(element, ShortPressCommandProperty);

    private static void Execute(Element element, BindableProperty commandProperty)
    {
        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        var command = (ICommand)element.GetValue(commandProperty);
        var parameter = GetCommandParameter(element);
        if (command?.CanExecute(parameter) == true)
        {
            command.Execute(parameter);
        }
    }
}
