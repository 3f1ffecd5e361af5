/*
 * Hosts the viewer in an Android WebView and turns raw touches into the viewer element's gestures.
 * Single-pointer events go through HandleTouch to the down, move and up handlers. These share the
 * start point, last move point, accumulated horizontal distance and scroll flag. The element
 * receives touch start, move, finish, tap and swipe callbacks with positions in dp. Multi-pointer
 * events go to a scale detector, and the next up is then ignored. Action modes, long clicks and
 * haptics are suppressed, and the element's AndroidFontScale drives the WebView's text zoom.
 */
#region Usings

using System;

using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Webkit;

using Ralmetra.Controls;
using Ralmetra.Droid.Viewer;

using Optional;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Point = Microsoft.Maui.Graphics.Point;
using View = Android.Views.View;

#endregion

[assembly: Xamarin.Forms.ExportRenderer(typeof(Ralmetra.Controls.ViewerWebView), typeof(Ralmetra.Droid.Renderers.ViewerWebViewRenderer))]

namespace Ralmetra.Droid.Renderers
{
    public class ViewerWebViewRenderer : HybridWebViewRenderer<ViewerWebView>
    {
        /// <summary>
        /// Device touch slop in pixels, the threshold that separates taps from swipes and starts
        /// horizontal scrolling.
        /// </summary>
        readonly int _scaledTouchSlop;
        readonly ScaleGestureDetector _scaleGestureDetector;
        /// <summary>
        /// Where the current gesture started, in pixels; None between an up and the next down.
        /// </summary>
        Option<int> _touchDownStartX;
        Option<int> _touchDownStartY;
        /// <summary>
        /// Last processed move position in pixels, from which each move's delta is measured.
        /// </summary>
        Option<int> _touchMoveLastX;
        Option<int> _touchMoveLastY;
        /// <summary>
        /// Signed horizontal travel in dp, summed over moves until scrolling starts.
        /// </summary>
        double _touchXDistanceSinceStart;
        bool _touchShouldScroll;

        /// <summary>
        /// Element.IsEnabled captured at down, so a gesture that started while disabled reports
        /// nothing even if the element becomes enabled partway through.
        /// </summary>
        bool _touchDownIsEnabled = true;
        /// <summary>
        /// True from the first move of an enabled gesture until its up; while it is set,
        /// multi-pointer events are not treated as pinches.
        /// </summary>
        bool _isSelectingText;
        /// <summary>
        /// Set by a multi-pointer event so that the next up produces no tap, swipe or finish
        /// callback.
        /// </summary>
        bool _isHandlingPinch;


        public ViewerWebViewRenderer(Context context) : base(context)
        {
            _scaledTouchSlop = ViewConfiguration.Get(context).ScaledTouchSlop;
            _scaleGestureDetector = new ScaleGestureDetector(context, new ViewerOnScaleGestureListener());
        }

        public override void OnInitializeNativeControl(global::Android.Webkit.WebView webView)
        {
            base.OnInitializeNativeControl(webView);

            webView.OverScrollMode = OverScrollMode.Never;
            webView.HorizontalScrollBarEnabled = false;
            webView.VerticalScrollBarEnabled = false;

            // Single-pointer touches are all marked handled in WebViewTouch, and horizontal
            // scrolling is done explicitly with ScrollBy in HandleMoveAction.
            webView.Touch += WebViewTouch;

            webView.Settings.AllowFileAccess = true;
            webView.Settings.AllowFileAccessFromFileURLs = true;
            webView.Settings.CacheMode = CacheModes.NoCache;
            webView.Settings.DisplayZoomControls = false;

            webView.LongClickable = false;
            // Marking long clicks handled keeps the WebView from acting on them.
            webView.LongClick += (s, ev) => ev.Handled = true;
            webView.HapticFeedbackEnabled = false;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == nameof(Element.AndroidFontScale))
                UpdateAndroidFontScale();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ViewerWebView> e)
        {
            base.OnElementChanged(e);

            UpdateAndroidFontScale();
        }

        public override void LoadHtml(string html, string baseUrl)
        {
            // Loading a blank page and clearing history before the new HTML leaves no earlier page
            // in the WebView's back history.
            LoadUrl("about:blank");
            Control.ClearHistory();
            base.LoadHtml(html, baseUrl);
        }

        /// <summary>
        /// Returning null from all four overloads keeps any action mode, including the text
        /// selection toolbar, from starting.
        /// </summary>
        public override ActionMode StartActionMode(ActionMode.ICallback callback)
        {
            return null;
        }

        public override ActionMode StartActionMode(ActionMode.ICallback callback, ActionModeType type)
        {
            return null;
        }

        public override ActionMode StartActionModeForChild(View originalView, ActionMode.ICallback callback)
        {
            return null;
        }

        public override ActionMode StartActionModeForChild(View originalView, ActionMode.ICallback callback, ActionModeType type)
        {
            return null;
        }

        void UpdateAndroidFontScale()
        {
            // TextZoom is a percentage, so an AndroidFontScale of 150 renders text at 150%; any
            // fractional part is truncated by the cast.
            Control.Settings.TextZoom = (int)Element.AndroidFontScale;
        }

        void WebViewTouch(object sender, TouchEventArgs e)
        {
            var touchEvent = e.Event;
            // A second pointer starts pinch handling unless text is being selected, in which case
            // the event goes down the single-touch path; Handled then follows the detector's
            // result.
            if (touchEvent.PointerCount > 1 && !_isSelectingText)
            {
                _isHandlingPinch = true;
                e.Handled = _scaleGestureDetector.OnTouchEvent(touchEvent);
            }
            else
            {
                HandleTouch(touchEvent);
                e.Handled = true;
            }
        }

        void HandleTouch(MotionEvent touchEvent)
        {
            // Only Down, Move and Up are handled; other actions leave the gesture state unchanged.
            switch (touchEvent.Action)
            {
                case MotionEventActions.Down:
                    HandleDownAction(touchEvent);
                    break;
                case MotionEventActions.Move:
                    HandleMoveAction(touchEvent);
                    break;
                case MotionEventActions.Up:
                    HandleUpAction(touchEvent);
                    break;
            }
        }

        void HandleDownAction(MotionEvent touchEvent)
        {
            var x = touchEvent.GetX();
            var y = touchEvent.GetY();

            // Positions stay in pixels for distance checks but are sent to the element in dp.
            var scaledX = Context.PixelsToDp(x);
            var scaledY = Context.PixelsToDp(y);

            _touchDownIsEnabled = Element.IsEnabled;

            if (_touchDownIsEnabled)
                Element.OnTouchStarted(new Point(scaledX, scaledY));

            // The start point and the last move point both begin at the down point, so the first
            // move is measured from here.
            _touchDownStartX = _touchMoveLastX = ((int) x).Some();
            _touchDownStartY = _touchMoveLastY = ((int) y).Some();
            _touchXDistanceSinceStart = 0;
            _touchShouldScroll = false;
        }

        void HandleMoveAction(MotionEvent touchEvent)
        {
            // With TouchMoveEnabled off, moves are ignored and the last move point is not updated.
            if (Element == null || !Element.TouchMoveEnabled)
                return;

            var x = touchEvent.GetX();
            var y = touchEvent.GetY();

            var scaledX = Context.PixelsToDp(x);
            var scaledY = Context.PixelsToDp(y);

            if (_touchDownIsEnabled)
            {
                _isSelectingText = true;

                _touchMoveLastX.MatchSome(lastX =>
                {
                    _touchMoveLastY.MatchSome(lastY =>
                    {
                        // OnTouchMove fires only when the dp position differs from the last
                        // move's.
                        if (scaledX != Context.PixelsToDp(lastX)
                            || scaledY != Context.PixelsToDp(lastY))
                        {
                            Element.OnTouchMove(new Point(scaledX, scaledY));
                        }
                    });

                    // The delta is positive for a leftward drag and is clamped so that scrolling
                    // cannot pass position 0. Example: with ScrollX 30 and a drag 50 pixels right,
                    // deltaX is max(-50, -30) = -30.
                    var deltaX = Math.Max(lastX - x, -Control.ScrollX);

                    if (!_touchShouldScroll)
                    {
                        // Example: moves of +4 and +5 dp add up to 9; once the absolute total
                        // passes the slop, scrolling turns on and stays on for the rest of the
                        // gesture.
                        _touchXDistanceSinceStart += Context.PixelsToDp(x - lastX);

                        if (Math.Abs(_touchXDistanceSinceStart) > _scaledTouchSlop)
                        {
                            _touchShouldScroll = true;
                        }
                    }

                    // Scrolling also needs the element's ShouldScroll and a non-zero delta;
                    // CanScrollHorizontally checks the direction given by the sign of deltaX.
                    if (_touchShouldScroll && Element.ShouldScroll && Math.Abs(deltaX) > 0)
                    {
                        var canScrollHorizontal = Control.CanScrollHorizontally((int)deltaX);
                        if (canScrollHorizontal)
                        {
                            Control.ScrollBy((int)deltaX, 0);
                        }
                    }
                });
            }

            // Updated even for gestures that started disabled, so every move is measured from the
            // latest point.
            _touchMoveLastX = ((int) x).Some();
            _touchMoveLastY = ((int) y).Some();
        }

        void HandleUpAction(MotionEvent touchEvent)
        {
            // The up that ends a pinch clears the flag and does nothing else; the start and last
            // points keep their values until the next down.
            if (_isHandlingPinch)
            {
                _isHandlingPinch = false;
                return;
            }

            var x = touchEvent.GetX();
            var y = touchEvent.GetY();

            var scaledX = Context.PixelsToDp(x);
            var scaledY = Context.PixelsToDp(y);

            if (_touchDownIsEnabled)
            {
                _isSelectingText = false;

                _touchDownStartX.MatchSome(startX =>
                {
                    _touchDownStartY.MatchSome(startY =>
                    {
                        // Straight-line distance in pixels from the down point. Example: start
                        // (100,100) and up (103,104) gives sqrt(9+16) = 5, which is a tap when the
                        // slop is at least 5.
                        var deltaX = (int)Math.Sqrt(
                            Math.Pow(x - startX, 2) + Math.Pow(y - startY, 2));
                        if (deltaX <= _scaledTouchSlop)
                        {
                            Element.OnTapped(new Point(scaledX, scaledY));
                        }
                        else
                        {
                            // A long movement with horizontal travel within the slop is neither a
                            // tap nor a swipe; otherwise the sign of the horizontal travel picks
                            // the swipe direction.
                            var distanceX = Math.Abs(x - startX);
                            if (distanceX <= _scaledTouchSlop)
                                return;

                            if (x > startX)
                            {
                                Element.OnSwipedRight();
                            }
                            else
                            {
                                Element.OnSwipedLeft();
                            }
                        }
                    });
                });

                // Finish is reported for every enabled, non-pinch gesture, after any tap or swipe.
                Element.OnTouchFinished(new Point(scaledX, scaledY));
            }

            // Clearing the points means a move or up without a new down cannot reuse the old
            // gesture, because MatchSome skips None.
            _touchDownStartX = _touchMoveLastX = Option.None<int>();
            _touchDownStartY = _touchMoveLastY = Option.None<int>();
        }
    }
}
