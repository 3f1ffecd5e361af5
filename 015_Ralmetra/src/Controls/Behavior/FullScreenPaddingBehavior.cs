using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Behavior;

/// <summary>
/// Pads the element it is attached to by the insets of its Kind (see FullScreenService.GetPadding)
/// on top of the padding the element had when attached; applied on attach, on every
/// FullScreenService refresh and when Kind changes; the element gets its own padding back on detach.
/// </summary>
public abstract class FullScreenPaddingBehavior<T> : Behavior<T> where T : BindableObject
{
    public static readonly BindableProperty KindProperty =
        BindableProperty.Create(nameof(Kind), typeof(FullScreenPaddingKind), typeof(FullScreenPaddingBehavior<T>), FullScreenPaddingKind.None,
            propertyChanged: (b, _, _) => ((FullScreenPaddingBehavior<T>)b).Apply());

    private T _element;
    private Thickness _ownPadding;

    public FullScreenPaddingKind Kind
    {
        get => (FullScreenPaddingKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    protected abstract Thickness GetPadding(T element);

    protected abstract void SetPadding(T element, Thickness padding);

    protected override void OnAttachedTo(T bindable)
    {
        base.OnAttachedTo(bindable);
        _element = bindable;
        _ownPadding = GetPadding(bindable);
        FullScreenService.Refreshed += OnRefreshed;
        Apply();
    }

    protected override void OnDetachingFrom(T bindable)
    {
        FullScreenService.Refreshed -= OnRefreshed;
        SetPadding(bindable, _ownPadding);
        _element = null;
        base.OnDetachingFrom(bindable);
    }

    private void OnRefreshed(object sender, EventArgs e) => Apply();

    private void Apply()
    {
        if (_element == null)
            return;

        var inset = FullScreenService.GetPadding(Kind);
        SetPadding(_element, new Thickness(
            _ownPadding.Left + inset.Left,
            _ownPadding.Top + inset.Top,
            _ownPadding.Right + inset.Right,
            _ownPadding.Bottom + inset.Bottom));
    }
}
