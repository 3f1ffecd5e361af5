using System;
using System.Reactive;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// A stream whose each value scrolls a list back to its first item
/// (effects:ScrollToBeginning.ScrollToBeginStream); the platform's effect follows it.
/// </summary>
public static class ScrollToBeginning
{
    public static readonly BindableProperty ScrollToBeginStreamProperty =
        BindableProperty.CreateAttached("ScrollToBeginStream", typeof(IObservable<Unit>), typeof(ScrollToBeginning), null);

    public static IObservable<Unit> GetScrollToBeginStream(BindableObject view) => (IObservable<Unit>)view.GetValue(ScrollToBeginStreamProperty);
    public static void SetScrollToBeginStream(BindableObject view, IObservable<Unit> value) => view.SetValue(ScrollToBeginStreamProperty, value);
}
