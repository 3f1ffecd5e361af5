using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// The reader's web view: its renderer takes the touches on the page and reports each gesture
/// here, positions in the page's units: a touch's start, its moves (while TouchMoveEnabled) and its
/// end, with a tap or a swipe to the left or right between them. ShouldScroll lets a horizontal
/// drag scroll the page; AndroidFontScale is the page's text zoom in percent.
/// </summary>
public class ViewerWebView : HybridWebView
{
    public static readonly BindableProperty AndroidFontScaleProperty =
        BindableProperty.Create(nameof(AndroidFontScale), typeof(double), typeof(ViewerWebView), 100d);

    public static readonly BindableProperty TouchMoveEnabledProperty =
        BindableProperty.Create(nameof(TouchMoveEnabled), typeof(bool), typeof(ViewerWebView), true);

    public static readonly BindableProperty ShouldScrollProperty =
        BindableProperty.Create(nameof(ShouldScroll), typeof(bool), typeof(ViewerWebView), false);

    public double AndroidFontScale
    {
        get => (double)GetValue(AndroidFontScaleProperty);
        set => SetValue(AndroidFontScaleProperty, value);
    }

    public bool TouchMoveEnabled
    {
        get => (bool)GetValue(TouchMoveEnabledProperty);
        set => SetValue(TouchMoveEnabledProperty, value);
    }

    public bool ShouldScroll
    {
        get => (bool)GetValue(ShouldScrollProperty);
        set => SetValue(ShouldScrollProperty, value);
    }

    public event EventHandler<Point> TouchStarted;
    public event EventHandler<Point> TouchMoved;
    public event EventHandler<Point> TouchFinished;
    public event EventHandler<Point> Tapped;
    public event EventHandler SwipedLeft;
    public event EventHandler SwipedRight;

    public void OnTouchStarted(Point point) => TouchStarted?.Invoke(this, point);

    public void OnTouchMove(Point point) => TouchMoved?.Invoke(this, point);

    public void OnTouchFinished(Point point) => TouchFinished?.Invoke(this, point);

    public void OnTapped(Point point) => Tapped?.Invoke(this, point);

    public void OnSwipedLeft() => SwipedLeft?.Invoke(this, EventArgs.Empty);

    public void OnSwipedRight() => SwipedRight?.Invoke(this, EventArgs.Empty);
}
