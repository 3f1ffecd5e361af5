using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Controls.Behavior;

/// <summary>
/// Pads the element it is attached to by the insets of its Kind (see GetInset)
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

        var inset = GetInset(Kind);
        SetPadding(_element, new Thickness(
            _ownPadding.Left + inset.Left,
            _ownPadding.Top + inset.Top,
            _ownPadding.Right + inset.Right,
            _ownPadding.Bottom + inset.Bottom));
    }

    /// <summary>
    /// The insets an element of the given kind is padded by: the status bar over tool bars, the
    /// bottom navigation bar under bottom bars and the viewer settings, the side insets (a side
    /// navigation bar) beside bars, and the display cutout around content. None without
    /// full-screen support.
    /// </summary>
    private static Thickness GetInset(FullScreenPaddingKind kind)
    {
        var screenInfo = IoCContainer.Instance.Resolve<IScreenInfo>();
        if (!screenInfo.HasFullscreenSupport)
            return new Thickness(0);

        bool HasAny(FullScreenPaddingKind flags) => (kind & flags) != 0;
        var top = HasAny(FullScreenPaddingKind.ToolBar | FullScreenPaddingKind.ViewerToolBar | FullScreenPaddingKind.Viewer);
        var bottom = HasAny(FullScreenPaddingKind.BottomBar | FullScreenPaddingKind.ViewerBottomBar | FullScreenPaddingKind.ViewerSettings | FullScreenPaddingKind.Viewer);
        var sides = top || bottom || HasAny(FullScreenPaddingKind.SideBar);
        var content = HasAny(FullScreenPaddingKind.Content | FullScreenPaddingKind.ViewerContent)
            ? screenInfo.ContentPadding
            : new Thickness(0);

        return new Thickness(
            (sides ? screenInfo.LeftPadding : 0) + content.Left,
            (top ? screenInfo.StatusBarHeightDp : 0) + content.Top,
            (sides ? screenInfo.RightPadding : 0) + content.Right,
            (bottom ? screenInfo.CurrentBottomNavigationBarHeight : 0) + content.Bottom);
    }
}
