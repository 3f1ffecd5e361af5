using System;
using System.Reactive;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// A stream whose each value scrolls a scroll view back to its top
/// (effects:ScrollToTopEffect.RequestStream); the platform's effect follows it.
/// </summary>
public static class ScrollToTopEffect
{
    public static readonly BindableProperty RequestStreamProperty =
        BindableProperty.CreateAttached("RequestStream", typeof(IObservable<Unit>), typeof(ScrollToTopEffect), null);

    public static IObservable<Unit> GetRequestStream(BindableObject view) => (IObservable<Unit>)view.GetValue(RequestStreamProperty);
    public static void SetRequestStream(BindableObject view, IObservable<Unit> value) => view.SetValue(RequestStreamProperty, value);
}
