/*
 * Replaces the platform's own touch scrolling with gesture-driven panning and snaps to dashboard
 * panels when the finger lifts. Touches on the inner HorizontalScrollView go to a GestureDetector.
 * Its listener calls OnScroll, which moves the view by each scroll delta and records the
 * direction. On Up, OnFling picks the neighbouring panel index and OnScrollToRequested animates
 * there. The last target index is kept so that a size change snaps to it again, and _isAttached,
 * true between ConnectHandler and DisconnectHandler, gates every animated scroll.
 */
using System;
using System.Threading.Tasks;
using Android.Animation;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Extensions;
using Ralmetra.Mobile.IoC;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Optional;
using Optional.Unsafe;
using View = Android.Views.View;

namespace Ralmetra.Droid.MauiHandlers;

using Log = Ralmetra.Mobile.Common.Extensions.Log;

public class HorizontalPanScrollViewHandler : ScrollViewHandler
{
    /// <summary>
    /// This is the maximum number of 1 ms waits for a pending layout before an animated scroll
    /// starts. The next constant is the animation length in milliseconds.
    /// </summary>
    private const int OnScrollLayoutCycle = 10;
    private const int OnScrollAnimationDuration = 200;

    private readonly GestureDetector _detector;
    private HorizontalScrollView _hScrollView;

    private bool _isAttached;
    /// <summary>
    /// True while the next OnScroll call must be dropped. It is set at construction and after every
    /// Up, and that dropped call clears it. So the first scroll delta of each gesture is ignored,
    /// and a gesture with no scroll delta does not snap.
    /// </summary>
    private bool _skipScroll;
    /// <summary>
    /// Set by each applied OnScroll and read on Up to choose the snap target.
    /// </summary>
    private Direction _currentScrollDirection;
    /// <summary>
    /// Holds the index of the last snap target, which OnSizeChanged scrolls to again. It is None
    /// until the first snap.
    /// </summary>
    private Option<int> _lastTargetItemIndex;
    
    public HorizontalPanScrollViewHandler()
    {
        var listener = new GestureListener(this);
        _detector = new GestureDetector(listener);
        _skipScroll = true;
    }

    protected override Microsoft.Maui.Platform.MauiScrollView CreatePlatformView()
    {
        var mauiScrollView = new Microsoft.Maui.Platform.MauiScrollView(new ContextThemeWrapper(MauiContext.Context, Resource.Style.DashboardScrollViewStyle), null, Resource.Attribute.scrollViewStyle)
        {
            OverScrollMode = OverScrollMode.Never,
            ClipToOutline = true
        };

        // FillViewport stretches the content to at least the width of the viewport.
        mauiScrollView.FillViewport = true;

        mauiScrollView.SetOrientation(ScrollOrientation.Horizontal);

        // After horizontal orientation is set, the first child is cast to HorizontalScrollView. If
        // there is no child, _hScrollView stays unset and no gesture handlers are attached.
        mauiScrollView.GetChildAt(0).SomeNotNull().MatchSome((child) =>
        {
            child.VerticalScrollBarEnabled = false;
            child.HorizontalScrollBarEnabled = false;
            child.OverScrollMode = OverScrollMode.Never;

            _hScrollView = (HorizontalScrollView)child;
            _hScrollView.GenericMotion += HandleGenericMotion;
            _hScrollView.Touch += HandleTouch;
        });
        
        return mauiScrollView;
    }

    /// <summary>
    /// Generic motion events go to the same detector, but only HandleTouch reacts to Up. These
    /// events can therefore pan the view without snapping it.
    /// </summary>
    private void HandleGenericMotion(object sender, View.GenericMotionEventArgs e)
    {
        e.SomeNotNull()
            .FlatMap((ev) => ev.Event.SomeNotNull())
            .MatchSome((ev) => { _detector.OnTouchEvent(ev); });
    }

    private void HandleTouch(object sender, View.TouchEventArgs e)
    {
        Log.DebugInfo(this, nameof(HandleTouch));
        // Marking the event handled keeps the scroll view's own touch scrolling from running, so
        // movement comes only from OnScroll.
        e.Handled = true;
        e.Event.SomeNotNull().MatchSome((ev) =>
        {
            Log.DebugInfo(this, $"{nameof(HandleTouch)} - {nameof(ev.Action)}:{ev.Action}");
            // On Up, the view snaps only if a scroll delta was applied since the last Up. Either
            // way, the skip flag is set again for the next gesture.
            if (ev.Action == MotionEventActions.Up)
            {
                if (!_skipScroll)
                {
                    OnFling(_currentScrollDirection);
                }
                _skipScroll = true;
            }
            // The Up event is still passed to the detector so that it can end the gesture.
            _detector.OnTouchEvent(ev);
        });
    }

    public void OnFling(Direction direction)
    {
        Log.DebugInfo(this, $"{nameof(OnFling)} - {nameof(direction)}:{direction}");
        ScrollToNearestItem(direction);
    }
    
    public void OnScroll(int distanceX, int distanceY)
    {
        Log.DebugInfo(this, $"{nameof(OnScroll)} - {nameof(distanceX)}:{distanceX} {nameof(distanceY)}:{distanceY}");
        if (_skipScroll)
        {
            _skipScroll = false;
            return;
        }

        // A positive delta moves the view toward a larger ScrollX, which this code calls Right.
        _currentScrollDirection = distanceX > 0 ? Direction.Right : Direction.Left;
        var currentX = _hScrollView.ScrollX;
        var currentY = _hScrollView.ScrollY;
        _hScrollView.ScrollTo(currentX + distanceX, currentY + distanceY);
        // The MAUI ScrollView's position is kept in step, converted from pixels to
        // device-independent units.
        this.VirtualControl().MatchSome((virtualControl) => ((Microsoft.Maui.Controls.ScrollView)virtualControl).SetScrolledPosition(Context.FromPixels(currentX + distanceX), Context.FromPixels(currentY + distanceY)));
    }

    private void ScrollToNearestItem(Direction direction)
    {
        Log.DebugInfo(this, $"{nameof(ScrollToNearestItem)} - {nameof(direction)}:{direction}");
        var layoutInfo = IoCContainer.Instance.Resolve<ILayoutInfo>();
        // The offset is converted out of pixels. The target computed from it goes to
        // OnScrollToRequested, which converts it back with ToPixels.
        var offsetPx = Context.FromPixels(_hScrollView.ScrollX);
        var itemWidthPx = layoutInfo.DashboardPanelMaxWidth;
        var itemSpacingPx = layoutInfo.DashboardPanelSpacing;
        // Example: offset 700, width 300, spacing 20 gives index 2; right targets 3, left targets 1.
        // Width and spacing are used together for both the index and the targets.
        var currentIndex = (int)Math.Round(offsetPx / (itemWidthPx + itemSpacingPx));
        // Right targets the next index. With index 2 from the example above, the target x is 3 ×
        // 320 = 960.
        var currentIndexWithoutEmptyItem = currentIndex + 1;
        if (direction == Direction.Right)
        {
            _lastTargetItemIndex = currentIndexWithoutEmptyItem.Some();
            OnScrollToRequested((currentIndexWithoutEmptyItem) * (itemWidthPx + itemSpacingPx), 0);
        }
        else
        {
            // Left targets the previous index, clamped so that index 0 stays at x 0.
            var currentIndexForDirectionLeft = (currentIndex - 1) < 0 ? 0 : (currentIndex - 1);
            _lastTargetItemIndex = currentIndexForDirectionLeft.Some();
            OnScrollToRequested((currentIndexForDirectionLeft) * (itemWidthPx + itemSpacingPx), 0);
        }
    }

    /// <summary>
    /// This is async void, so callers return before the scroll begins.
    /// </summary>
    private async void OnScrollToRequested(double targetX, double targetY)
    {
        Log.DebugInfo(this, $"{nameof(OnScrollToRequested)} - {nameof(targetX)}:{targetX} {nameof(targetY)}:{targetY}");
        if (!_isAttached)
        {
            return;
        }
        
        // Waits while the native view has a layout pending, so the scroll reads positions after
        // layout. A missing native control ends the wait at once.
        for (var cycle = 0; cycle < OnScrollLayoutCycle; cycle++)
        {
            if (this.NativeControl().Map(c => ((View)c).IsLayoutRequested).ValueOr(false) == false)
            {
                break;
            }

            await Task.Delay(TimeSpan.FromMilliseconds(1));
        }

        // The handler can be disconnected during the waits, so attachment is checked again.
        var optVirtualView = this.VirtualControl();
        if (!_isAttached || !optVirtualView.HasValue)
        {
            return;
        }

        var context = Context;
        var x = (int)context.ToPixels(targetX);
        var y = (int)context.ToPixels(targetY);

        // A virtual view is present here; the check above returns otherwise.
        var view = optVirtualView.ValueOrFailure();
        
        // The start position is captured once, and every animation frame interpolates from it.
        var currentX = _hScrollView.ScrollX;
        var currentY = _hScrollView.ScrollY;

        ValueAnimator.OfFloat(0f, 1f).SomeNotNull().MatchSome((animator) =>
        {
            animator.SetInterpolator(new AccelerateDecelerateInterpolator());
            animator.SetDuration(OnScrollAnimationDuration);
            animator.Update += (_, animatorUpdateEventArgs) =>
            {
                var v = (double)animatorUpdateEventArgs.Animation.AnimatedValue;
                var distX = GetDistance(currentX, x, v);
                var distY = GetDistance(currentY, y, v);

                // Vertical moves the native control, Horizontal moves the inner
                // HorizontalScrollView, and any other orientation moves both.
                switch (view.Orientation)
                {
                    case ScrollOrientation.Vertical:
                    {
                        this.NativeControl().MatchSome((c) => c.ScrollTo(distX, distY));

                        break;
                    }
                    case ScrollOrientation.Horizontal:
                    {
                        _hScrollView.ScrollTo(distX, distY);
                        break;
                    }
                    default:
                    {
                        _hScrollView.ScrollTo(distX, distY);
                        this.NativeControl().MatchSome((c) => c.ScrollTo(distX, distY));
                        break;
                    }
                }
            };
            // When the animation ends, the MAUI ScrollView receives the final position in
            // device-independent units.
            animator.AnimationEnd += (_, _) =>
            {
                var optView = this.VirtualControl();

                optView.MatchSome((virtualControl) =>
                {
                    ((Microsoft.Maui.Controls.ScrollView)virtualControl).SetScrolledPosition(context.FromPixels(_hScrollView.ScrollX), context.FromPixels(_hScrollView.ScrollY));
                });
            };

            animator.Start();
        });
    }

    protected override void ConnectHandler(Microsoft.Maui.Platform.MauiScrollView platformView)
    {
        base.ConnectHandler(platformView);

        // This enables OnScrollToRequested; before it is set, snap requests return at once.
        _isAttached = true;
        this.VirtualControl().MatchSome((virtualControl) => ((Microsoft.Maui.Controls.ScrollView)virtualControl).SizeChanged += OnSizeChanged);
    }

    /// <summary>
    /// After a resize, the last target index is scrolled to again, and its x is recomputed from the
    /// current layout info.
    /// </summary>
    private void OnSizeChanged(object? sender, System.EventArgs e)
    {
        _lastTargetItemIndex.MatchSome(ScrollToItem);
    }

    private void ScrollToItem(int itemIndex)
    {
        var layoutInfo = IoCContainer.Instance.Resolve<ILayoutInfo>();
        var itemWidthPx = layoutInfo.DashboardPanelMaxWidth;
        var itemSpacingPx = layoutInfo.DashboardPanelSpacing;

        OnScrollToRequested((itemIndex) * (itemWidthPx + itemSpacingPx), 0);
    }

    protected override void DisconnectHandler(Microsoft.Maui.Platform.MauiScrollView platformView)
    {
        base.DisconnectHandler(platformView);

        // Cleared so that requests still waiting for layout return without scrolling.
        _isAttached = false;

        _hScrollView.SomeNotNull().MatchSome((scrollview) => 
        {
            scrollview.GenericMotion -= HandleGenericMotion;
            scrollview.Touch -= HandleTouch;
        });

        this.VirtualControl().MatchSome((virtualControl) => ((Microsoft.Maui.Controls.ScrollView)virtualControl).SizeChanged -= OnSizeChanged);
    }

    /// <summary>
    /// Interpolates linearly by the fraction v and truncates to int. Start 100, target 700 and v
    /// 0.25 give 250.
    /// </summary>
    private static int GetDistance(double start, double position, double v)
    {
        return (int)(start + (position - start) * v);
    }

    /// <summary>
    /// Turns detector callbacks into handler calls. Only OnScroll drives the handler; OnFling only
    /// logs and defers to the base.
    /// </summary>
    private class GestureListener : GestureDetector.SimpleOnGestureListener
    {
        private readonly HorizontalPanScrollViewHandler _handler;

        public GestureListener(HorizontalPanScrollViewHandler handler)
        {
            _handler = handler;
        }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            Log.DebugInfo(this, $"${nameof(OnFling)} {nameof(velocityX)}:{velocityX} {nameof(velocityY)}:{velocityY}");
            return base.OnFling(e1, e2, velocityX, velocityY);
        }

        public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            Log.DebugInfo(this, $"${nameof(OnScroll)} {nameof(distanceX)}:{distanceX} {nameof(distanceY)}:{distanceY}");
            // The deltas are truncated to whole pixels before the handler scrolls.
            _handler.OnScroll((int) distanceX, (int) distanceY);
            return base.OnScroll(e1, e2, distanceX, distanceY);
        }
    }
}
