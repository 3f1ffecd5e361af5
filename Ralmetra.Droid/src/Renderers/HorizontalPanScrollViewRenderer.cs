/*
 * Turns a scroll view into a pager of equally spaced panels. Once the element reports a
 * ContentSize change, touches on the inner HorizontalScrollView are consumed and fed to a
 * GestureDetector, whose scroll callbacks move the view by hand. Lifting the finger after a drag
 * animates to the next or previous panel in the last drag direction. _skipScroll,
 * _currentScrollDirection and _lastTargetItemIndex carry state between touch events, scroll
 * callbacks and size changes. Positions are converted between pixels and device-independent units,
 * and the resting position is reported to Controller.
 */
using Android.Views;
using Android.Views.Animations;
using Ralmetra.Controls;
using Ralmetra.Droid.Renderers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Optional;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public class HorizontalPanScrollViewRenderer : ScrollViewRenderer
    {
        /// <summary>
        /// Caps how many 1 ms waits for a pending layout happen before a snap animation starts
        /// anyway.
        /// </summary>
        private const int OnScrollLayoutCycle = 10;
        private const int OnScrollAnimationDuration = 200;

        private readonly GestureDetector _detector;
        private global::Android.Widget.HorizontalScrollView _hScrollView;
        private bool _isAttached;

        /// <summary>
        /// Drops the first detector scroll of each drag; once cleared, it also signals that the
        /// current touch has dragged.
        /// </summary>
        private bool _skipScroll;
        private Direction _currentScrollDirection;
        /// <summary>
        /// Panel index of the latest snap, requested again after a size change; it is None until
        /// the first snap.
        /// </summary>
        private Option<int> _lastTargetItemIndex;

        public HorizontalPanScrollViewRenderer()
        {
            var listener = new GestureListener(this);
            _detector = new GestureDetector(listener);
            // Armed from the start, so the very first drag also ignores its first scroll callback.
            _skipScroll = true;
        }

        public class GestureListener : GestureDetector.SimpleOnGestureListener
        {
            private readonly HorizontalPanScrollViewRenderer _renderer;

            public GestureListener(HorizontalPanScrollViewRenderer renderer)
            {
                _renderer = renderer;
            }

            /// <summary>
            /// Flings are not acted on here; snapping starts from the renderer's touch handler when
            /// the finger lifts.
            /// </summary>
            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                return base.OnFling(e1, e2, velocityX, velocityY);
            }

            public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                // Distances are truncated to whole pixels. GestureDetector reports previous minus
                // current position, so a finger moving left gives a positive distanceX and
                // increases ScrollX.
                _renderer.OnScroll((int)distanceX, (int)distanceY);
                return base.OnScroll(e1, e2, distanceX, distanceY);
            }
        }

        /// <summary>
        /// Linear interpolation by the animation fraction v, truncated to int: start 100, target
        /// 400 and v 0.5 give 250.
        /// </summary>
        private static int GetDistance(double start, double position, double v) => (int)(start + (position - start) * v);

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null && Element == null)
            {
                return;
            }

            // Moves the handlers from the old element to the new one, so a replaced element no
            // longer drives this renderer.
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;
                e.OldElement.SizeChanged -= OnSizeChanged;
            }
            e.NewElement.PropertyChanged += OnElementPropertyChanged;
            e.NewElement.SizeChanged += OnSizeChanged;

            OverScrollMode = OverScrollMode.Never;
        }

        private void HandleTouch(object sender, TouchEventArgs e)
        {
            // Marking the event handled stops the native view from scrolling on its own, so all
            // movement comes from OnScroll.
            e.Handled = true;

            var motionEvent = e.Event;
            if (motionEvent == null)
            {
                return;
            }

            if (motionEvent.Action == MotionEventActions.Up)
            {
                // Re-arms the skip so the first scroll of the next drag is ignored, then snaps in
                // the last drag direction if this touch dragged.
                var dragged = !_skipScroll;
                _skipScroll = true;
                if (dragged)
                {
                    OnFling(_currentScrollDirection);
                }
            }
            // The detector still receives every event, including the Up that just triggered a
            // snap.
            _detector?.OnTouchEvent(e.Event);
        }

        private void HandleGenericMotion(object sender, GenericMotionEventArgs e)
        {
            // Generic motion events feed the same detector, so they can drive OnScroll like touch
            // drags.
            _detector?.OnTouchEvent(e.Event);
        }

        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Wiring waits for a ContentSize change and runs only while _hScrollView is unset. The
            // first child is taken as the HorizontalScrollView, and each handler is unsubscribed
            // before it is added so it is never attached twice.
            if (e.PropertyName == "ContentSize")
            {
                if (ChildCount > 0 && (_hScrollView == null))
                {
                    var view = GetChildAt(0);

                    view.GenericMotion -= HandleGenericMotion;
                    view.Touch -= HandleTouch;

                    _hScrollView = (global::Android.Widget.HorizontalScrollView)view;

                    _hScrollView.GenericMotion += HandleGenericMotion;
                    _hScrollView.Touch += HandleTouch;
                    view.VerticalScrollBarEnabled = false;
                    view.HorizontalScrollBarEnabled = false;

                    view.OverScrollMode = OverScrollMode.Never;
                }
            }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Requests the last snapped panel again with the layout values current at that moment;
            // nothing happens before the first snap.
            _lastTargetItemIndex.MatchSome(ScrollToItem);
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            _isAttached = true;
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            _isAttached = false;
        }

        /// <summary>
        /// Callers fire and forget this async void method; a request made while the view is
        /// detached is dropped.
        /// </summary>
        private async void OnScrollToRequested(double targetX, double targetY)
        {
            if (!_isAttached)
            {
                return;
            }

            var cycle = 0;

            // Waits for a pending layout so the scroll extents are current, giving up after
            // OnScrollLayoutCycle delays.
            while (IsLayoutRequested)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(1));
                cycle++;
                if (cycle >= OnScrollLayoutCycle)
                {
                    break;
                }
            }

            // Targets arrive in device-independent units and are converted to pixels; the start
            // offsets are read once, so the animation runs from where the inner view stood when it
            // began.
            var context = Context;
            var x = (int)context.ToPixels(targetX);
            var y = (int)context.ToPixels(targetY);
            
            var view = (Microsoft.Maui.Controls.ScrollView)Element;
            var currentX = _hScrollView.ScrollX;
            var currentY = _hScrollView.ScrollY;
            
            var animator = global::Android.Animation.ValueAnimator.OfFloat(0.0f, 1.0f);
            animator.SetInterpolator(new AccelerateDecelerateInterpolator());
            animator.SetDuration(OnScrollAnimationDuration);
            animator.Update += (object o, global::Android.Animation.ValueAnimator.AnimatorUpdateEventArgs animatorUpdateEventArgs) =>
            {
                var v = (double)animatorUpdateEventArgs.Animation.AnimatedValue;
                var distanceX = GetDistance(currentX, x, v);
                var distanceY = GetDistance(currentY, y, v);
                
                // Vertical moves only this outer view, Horizontal moves only the inner
                // HorizontalScrollView, and any other orientation moves both.
                switch (view.Orientation)
                {
                    case Microsoft.Maui.ScrollOrientation.Vertical:
                        ScrollTo(distanceX, distanceY);
                        break;
                    case Microsoft.Maui.ScrollOrientation.Horizontal:
                        _hScrollView.ScrollTo(distanceX, distanceY);
                        break;
                    default:
                        _hScrollView.ScrollTo(distanceX, distanceY);
                        ScrollTo(distanceX, distanceY);
                        break;
                }

            };
            animator.AnimationEnd += (sender, e) =>
            {
                // Once the animation ends, the resting position goes back to Controller in
                // device-independent units, unless no Controller is set.
                if (Controller == null)
                {
                    return;
                }
                
                Controller.SetScrolledPosition(context.FromPixels(_hScrollView.ScrollX), context.FromPixels(_hScrollView.ScrollY));
            };
            animator.Start();
        }

        private void ScrollToNearestItem(Direction direction)
        {
            // Panel width and spacing are resolved on every snap, and all offsets here are in
            // device-independent units.
            var layoutInfo = IoCContainer.Instance.Resolve<ILayoutInfo>();
            var currentX = Context.FromPixels(_hScrollView.ScrollX);
            var panelMaxWidth = layoutInfo.DashboardPanelMaxWidth;
            var panelSpacing = layoutInfo.DashboardPanelSpacing;

            // Panel index is rounded from the offset divided by panel width plus spacing,
            // e.g. 620 / 320 rounds to 2.
            var currentIndex = (int)Math.Round(currentX / (panelMaxWidth + panelSpacing));
            // Continuing the example with width plus spacing 320, Right targets panel 3 at 960 and
            // Left targets panel 1 at 320. Math.Round rounds halves to even, so 1.5 and 2.5 both
            // give 2.
            var nextIndex = currentIndex + 1;

            if (direction == Direction.Right)
            {
                _lastTargetItemIndex = nextIndex.Some();
                OnScrollToRequested(nextIndex * (panelMaxWidth + panelSpacing), 0);
                return;
            }
            
            // Left never goes below panel 0.
            var prevIndex = (currentIndex - 1 < 0) ? 0 : currentIndex - 1;
            _lastTargetItemIndex = prevIndex.Some();
            OnScrollToRequested(prevIndex * (panelMaxWidth + panelSpacing), 0);

        }
        
        private void ScrollToItem(int itemIndex)
        {
            var layoutInfo = IoCContainer.Instance.Resolve<ILayoutInfo>();
            var panelMaxWidth = layoutInfo.DashboardPanelMaxWidth;
            var panelSpacing = layoutInfo.DashboardPanelSpacing;

            // The target offset uses the same stride as snapping: index times panel width plus
            // spacing.
            OnScrollToRequested(itemIndex * (panelMaxWidth + panelSpacing), 0);
        }

        /// <summary>
        /// Called when a drag ends, with the direction recorded by the last OnScroll.
        /// </summary>
        public void OnFling(Direction direction)
        {
            ScrollToNearestItem(direction);
        }

        public void OnScroll(int distanceX, int distanceY)
        {
            // The first callback after arming only clears the flag, which is also how HandleTouch
            // learns that a drag happened.
            if (_skipScroll)
            {
                _skipScroll = false;
                return;
            }

            // A zero distance counts as Left.
            _currentScrollDirection = distanceX > 0 ? Direction.Right : Direction.Left;

            var x = _hScrollView.ScrollX;
            var y = _hScrollView.ScrollY;
            // Scrolls the inner view by the pixel delta, then reports the intended new position in
            // device-independent units to Controller, if one is set.
            _hScrollView.ScrollTo(x + distanceX, y + distanceY);
            
            if (Controller == null)
            {
                return;
            }
            
            Controller.SetScrolledPosition(Context.FromPixels(x + distanceX), Context.FromPixels(y + distanceY));
        }
    }


}
