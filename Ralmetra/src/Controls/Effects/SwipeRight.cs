using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// Attached to a view: a swipe to the right over it runs SwipeRightCommand (the back gesture of
/// the screens that set it).
/// </summary>
public static class SwipeRight
{
    public static readonly BindableProperty SwipeRightCommandProperty =
        BindableProperty.CreateAttached("SwipeRightCommand", typeof(ICommand), typeof(SwipeRight), null, propertyChanged: OnCommandChanged);

    public static ICommand GetSwipeRightCommand(BindableObject view) => (ICommand)view.GetValue(SwipeRightCommandProperty);

    public static void SetSwipeRightCommand(BindableObject view, ICommand value) => view.SetValue(SwipeRightCommandProperty, value);

    private static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not View view)
        {
            return;
        }

        foreach (var old in view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(g => g.Direction == SwipeDirection.Right).ToList())
        {
            view.GestureRecognizers.Remove(old);
        }

        if (newValue is ICommand command)
        {
            view.GestureRecognizers.Add(new SwipeGestureRecognizer { Direction = SwipeDirection.Right, Command = command });
        }
    }
}
