using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Core.Utils.Client;
using System.Reactive.Linq;
using static Ralmetra.Events.UiEvents;

namespace Ralmetra.Controls.Behavior;

/// <summary>
/// Keeps the view it is attached to above the on-screen keyboard: while attached, the view's bottom
/// margin follows the keyboard's height (KeyboardHeightChanged; 0 when the keyboard closes), its
/// other margins stay.
/// </summary>
public class KeyboardHeightAwareBehavior : Behavior<View>
{
    private IDisposable _subscription;

    protected override void OnAttachedTo(View bindable)
    {
        base.OnAttachedTo(bindable);
        _subscription = EventsHub.EventsStream<KeyboardHeightChanged>()
            .ObserveOnUI()
            .Subscribe(e =>
            {
                var margin = bindable.Margin;
                bindable.Margin = new Thickness(margin.Left, margin.Top, margin.Right, Math.Max(0, e.NewHeight));
            });
    }

    protected override void OnDetachingFrom(View bindable)
    {
        _subscription?.Dispose();
        _subscription = null;
        base.OnDetachingFrom(bindable);
    }
}
