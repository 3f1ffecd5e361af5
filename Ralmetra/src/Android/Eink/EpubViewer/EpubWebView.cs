/*
 * Extends a web view for reading EPUB pages with tap, swipe and pinch gestures and a short
 * animated horizontal scroll. Single-pointer touches go to a GestureDetector and multi-pointer
 * ones go to a ScaleGestureDetector; once both exist, the base view no longer sees touches. A
 * confirmed single tap first asks the page script whether a link was hit and then waits 150 ms.
 * Unless UrlClicked or a pinch cancels it, the tap is then mapped by horizontal position to OnTap,
 * OnPrevPage or OnNextPage on the UI thread. Flings turn pages, pinches end in OnScaledUp or
 * OnScaledDown, and OnSizeChanged sets the tap zones.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using Ralmetra.Core.Utils.Diag;
using Activity = global::Android.App.Activity;
using View = global::Android.Views.View;
using WebView = global::Android.Webkit.WebView;

namespace Ralmetra.Android.Eink.EpubViewer
{
    using Log = Ralmetra.Core.Utils.Diag.Log;
    public class EpubWebView : WebView, GestureDetector.IOnGestureListener, ScaleGestureDetector.IOnScaleGestureListener
    {
        #region Animated scrolling

        /// <summary>
        /// Non-null only while an animated scroll runs; during that time it also blocks new
        /// animations, flings and scroll gestures.
        /// </summary>
        private Scroller scroller = null;

        private const int DURATION = 250;
        private bool animtedScroll = false;

        /// <summary>
        /// Scrolls horizontally by distance pixels over DURATION ms from the current position and
        /// is ignored while another animation runs. Invalidate triggers the first OnDraw, which
        /// drives the animation.
        /// </summary>
        public void AnimateScroll(int distance)
        {
            if (scroller != null)
                return;

            this.animtedScroll = true;
            scroller = new Scroller(this.Context);
            scroller.StartScroll(ScrollX, ScrollY, distance, 0, DURATION);

            this.Invalidate();
        }

        /// <summary>
        /// This event is fired on each frame drawn.
        /// </summary>
        public event Action OnRepaint;  // difficult to lazy create

        public event Action OnAnimateScrollEnd;   // difficult to lazy create

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // While the scroller is active, each frame moves to its next position, and ScrollTo
            // repaints, which brings the next OnDraw. When it finishes, the scroller is released
            // and OnAnimateScrollEnd fires. OnRepaint fires only on frames drawn with no animation
            // running.
            if (scroller != null)
            {
                if (scroller.ComputeScrollOffset())
                {
                    ScrollTo(scroller.CurrX, scroller.CurrY);
                }
                else
                {
                    animtedScroll = false;
                    scroller.Dispose();     // workaround for purge
                    scroller = null;
                    if (OnAnimateScrollEnd != null)
                        OnAnimateScrollEnd();
                }
            }
            else
                FireOnDrawEvent();
        }

        private void FireOnDrawEvent()
        {
            if (OnRepaint != null)
                OnRepaint();
        }

        #endregion

        public EpubWebView(Context ctx) : base(ctx) { }
        public EpubWebView(IntPtr javaRef, JniHandleOwnership own) : base(javaRef, own) { }
        public EpubWebView(Context ctx, IAttributeSet attrSet, int style) : base(ctx, attrSet, style) { }
        public EpubWebView(Context ctx, IAttributeSet attrSet) : base(ctx, attrSet) { }

        public event Action<int, int> OnNewSize;   // difficult to lazy create

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            // The middle tap zone is the central half, with at least 100 px left on each side.
            // E.g. width 1000 gives 250..750; width 300 gives 75 raised to 100 and 225 lowered to
            // 200, so the zone is 100..200.
            leftTapThreshold = w / 4;
            rightTapThreshold = w - leftTapThreshold;

            leftTapThreshold = Math.Max(leftTapThreshold, 100);
            rightTapThreshold = Math.Min(rightTapThreshold, w - 100);

            if (OnNewSize != null)
                OnNewSize(w, h);
        }
        // for fast page flip we allow up to 25% on both sides

        // this translates to 50% in the middle i hope
        // adding or substracting 100 to make sure that there is always something
        // in the middle

        #region Tap and gestures

        DateTime lastTap = DateTime.MinValue;

        GestureDetector gestureDetector = null;
        ScaleGestureDetector mTouchDetector = null;

        private const int SWIPE_MIN_DISTANCE = 120;
        private const int SWIPE_MAX_OFF_PATH = 250;
        private const int SWIPE_THRESHOLD_VELOCITY = 200;
        /// <summary>
        /// Swipe thresholds are read from the device's ViewConfiguration in SetupGestureListeners.
        /// </summary>
        private int swipeMinDistance; 
        private int swipeMaxOffPath; 
        private int swipeVelocity;

        /// <summary>
        /// Screen-x bounds of the middle tap zone used by BookTap.
        /// </summary>
        private int leftTapThreshold;
        private int rightTapThreshold;

        /// <summary>
        /// Must be called before gestures work; until then, OnTouchEvent passes every touch to the
        /// base view.
        /// </summary>
        public void SetupGestureListeners(Activity ctx)
        {
            gestureDetector = new GestureDetector(this);
            gestureDetector.SingleTapConfirmed += gestureDetector_SingleTapConfirmed;
            gestureDetector.DoubleTap += gestureDetector_DoubleTap;

            try
            {
                // HACK: played with values *1..*16
                // Source of values here
                // http://stackoverflow.com/questions/22709390/android-gesture-detector-cancelling-single-tap-on-second-tap
                Java.Lang.Reflect.Field doubleTapSlopSquare = Java.Lang.Class.FromType(typeof(GestureDetector)).GetDeclaredField("mTouchSlopSquare");
                // Reflection raises the detector's private touch slop to at least eight times the
                // scaled touch slop, so a slightly moving finger still counts as a tap. If the
                // field is missing or inaccessible, the exception is ignored and the default
                // stays.
                doubleTapSlopSquare.Accessible = true;
                int val = Math.Max(
                            doubleTapSlopSquare.GetInt(gestureDetector),
                            ViewConfiguration.Get(ctx).ScaledTouchSlop * 8);
                doubleTapSlopSquare.SetInt(gestureDetector, val);
            }
            catch (Exception)
            {
            }

            mTouchDetector = new ScaleGestureDetector(ctx, this);

            int width = ctx.WindowManager.DefaultDisplay.Width;

            // Every x falls in the middle zone until OnSizeChanged sets real bounds; calling this
            // method after a size change resets the bounds the same way.
            leftTapThreshold = Int32.MinValue;
            rightTapThreshold = Int32.MaxValue;

            ViewConfiguration vc = ViewConfiguration.Get(ctx);
            swipeMinDistance = vc.ScaledTouchSlop;
            swipeVelocity = vc.ScaledMinimumFlingVelocity;
            // A fling whose vertical drift exceeds three paging slops does not count as a page
            // swipe.
            swipeMaxOffPath = vc.ScaledPagingTouchSlop * 3;

        }

        /// <summary>
        /// Double taps skip the 150 ms timer and go straight to the page script with the double
        /// flag set; they do not update lastTap.
        /// </summary>
        protected virtual void gestureDetector_DoubleTap(object sender,
            GestureDetector.DoubleTapEventArgs e)
        {
            Log.Verbose(this, "gestureDetector_DoubleTap");

            if (!CanDoBaseTap())
                return;

            if (e.Event.PointerCount != 1)
                return;

            NativeTap(e.Event, true);
        }

        /// <summary>
        /// Converts the event's screen coordinates to view coordinates by subtracting the view's
        /// screen position; e.g. raw x 420 with the view at 20 gives 400. InvariantCulture keeps a
        /// dot as the decimal separator, so the script call stays valid in any locale.
        /// </summary>
        protected virtual void NativeTap(MotionEvent ev, bool makeItDouble)
        {
            Log.Verbose(this, "NativeTap");

            int[] screenPos = new int[2];
            GetLocationOnScreen(screenPos);

            float x = ev.RawX - screenPos[0];
            float y = ev.RawY - screenPos[1];
            LoadUrl(string.Format(CultureInfo.InvariantCulture, "javascript:checkUrlClick({0}, {1}, {2})",
                x, y, makeItDouble ? "true" : "false"));

        }

        void gestureDetector_SingleTapConfirmed(object sender, GestureDetector.SingleTapConfirmedEventArgs e)
        {
            Log.Verbose(this, "gestureDetector_SingleTapConfirmed");

            HandleTapGesture(sender, e);
        }

        /// <summary>
        /// Ignored within 200 ms of the previous accepted tap and for multi-pointer events.
        /// Otherwise the pending tap is dropped, the page script is asked about links, and a
        /// one-shot 150 ms timer carries a new id for this tap.
        /// </summary>
        public void HandleTapGesture(object sender, GestureDetector.SingleTapConfirmedEventArgs args)
        {
            if (!CanDoBaseTap())
                return;

            if (args.Event.PointerCount != 1)
                return;

            lastTap = DateTime.Now;

            KillTapTimer();
            // Clears a cancel left by an earlier pinch, so only a pinch that starts after this
            // point cancels this tap.
            _cancelTap = false;
            NativeTap(args.Event, false);
            lastTapId++;
            TapState ts = new TapState() { Id = lastTapId, Event = args.Event };
            tapTimer = new Timer(OnTapTimerElapsed, ts, 150, -1);
        }

        /// <summary>
        /// lastTap starts at DateTime.MinValue, so the first tap always passes.
        /// </summary>
        private bool CanDoBaseTap()
        {
            const int DOUBLE_TAP_TIMEOUT = 200;
            double ms = DateTime.Now.Subtract(lastTap).TotalMilliseconds;
            bool res = ms >= DOUBLE_TAP_TIMEOUT;
            Log.Verbose(this, string.Format("CanDoBaseTap result={0}", res));
            return res;
        }

        /// <summary>
        /// Called when the page script reports a link hit; disposing the timer before it fires
        /// keeps BookTap from also running for that tap.
        /// </summary>
        public void UrlClicked()
        {
            // JS html might have handled the tap already
            KillTapTimer();
        }

        private void KillTapTimer()
        {
            if (tapTimer != null)
            {
                tapTimer.Dispose();
                tapTimer = null;
            }
        }

        private int lastTapId = 0;

        Timer tapTimer;

        class TapState
        {
            public int Id;
            public MotionEvent Event;
        }

        /// <summary>
        /// Runs on a thread-pool thread. A pinch begun since the tap consumes the cancel flag and
        /// drops the tap. Otherwise the work moves to the UI thread through Post, where a tap
        /// superseded by a newer one, seen as a different id, is dropped.
        /// </summary>
        private void OnTapTimerElapsed(object o)
        {
            TapState state = (TapState)o;

            if (_cancelTap)
            {
                _cancelTap = false;
                return;
            }

            // this post is not needed on windows, only the ctx.Invoke (posts a callback on ui thread )
            this.Post( () =>
            {
                if (state.Id != lastTapId)
                    return;

                BookTap(state.Event);
            });

        }

        void text_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            Log.Warning(this, "focus={0}", e.HasFocus);
        }

        private AutoCompleteTextView GetTextView()
        {
            IntPtr ptrClass = JNIEnv.FindClass("android/webkit/WebView");
            IntPtr ptrField = JNIEnv.GetFieldID(ptrClass, "mWebTextView", "Landroid/webkit/WebTextView");
            return GetObject<AutoCompleteTextView>(JNIEnv.GetObjectField(this.Handle, ptrField), JniHandleOwnership.DoNotTransfer);
        }

        /// <summary>
        /// When both detectors exist, the result comes only from them, so the base web view
        /// receives no touches.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            Log.Verbose(this, "OnTouchEvent");

            bool res = false;

            if (e == null)
                return false;

            // gesture detector needs the first event to catch single and double taps
            // after such tap passes to base only second event
            // othertwise, scale gesture detector gets messed up and it doesn't work or is overriden 
            // until webview stuff overrides it.
            if (gestureDetector != null && mTouchDetector != null)
            {
                if (e.PointerCount == 1)
                {
                    res = gestureDetector.OnTouchEvent(e);
                    Log.Verbose(this, string.Format("gestureDetector.OnTouchEvent={0}", res));
                }
                else
                {
                    res = mTouchDetector.OnTouchEvent(e);
                }
            }
            else
                res = base.OnTouchEvent(e);

            return res;
        }

        /// <summary>
        /// Returning true marks the down as handled, so the view keeps receiving the rest of the
        /// gesture.
        /// </summary>
        public bool OnDown(MotionEvent e)
        {
            Log.Verbose(this, "OnDown");
            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            Log.Verbose(this, "OnFling");
            return HandleFlingGesture(e1, e2, velocityX);
        }

        /// <summary>
        /// Returns false only while an animated scroll runs or when an event is missing; otherwise
        /// the fling is consumed. A too-vertical fling turns no page. A fast enough fling pages by
        /// direction: start x 600 and end x 400 is a leftward move of 200 px, which fires
        /// OnNextPage if it exceeds swipeMinDistance.
        /// </summary>
        public bool HandleFlingGesture(MotionEvent e1, MotionEvent e2, float velocityX)
        {
            if (scroller != null)
                return false;

            if (e1 == null || e2 == null) return false;

            if (Math.Abs(e1.RawY - e2.RawY) > swipeMaxOffPath)
                return true;

            if (Math.Abs(velocityX) > swipeVelocity)
            {
                if (e1.RawX - e2.RawX > swipeMinDistance)
                {
                    if (OnNextPage != null)
                        OnNextPage();
                }
                else if (e2.RawX - e1.RawX > swipeMinDistance)
                {
                    if (OnPrevPage != null)
                        OnPrevPage();
                }
            }

            return true;
        }

        public void OnLongPress(MotionEvent e)
        {
            Log.Verbose(this, "OnLongPress");
        }

        /// <summary>
        /// Reports the scroll as handled only when no animated scroll is running.
        /// </summary>
        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            Log.Verbose(this, "OnScroll");
            
            return scroller == null;
        }

        public void OnShowPress(MotionEvent e)
        {
            Log.Verbose(this, "OnShowPress");
        }

        #endregion

        #region Fast Flip

        /// <summary>
        /// When false, taps outside the middle zone do nothing.
        /// </summary>
        public bool FastPageFlipEnabled { get; set; }

        /// <summary>
        /// Compares the raw screen x with the zone bounds: the middle fires OnTap, the left fires
        /// OnPrevPage and the right fires OnNextPage, the last two only when FastPageFlipEnabled is
        /// set. The return value is always true.
        /// </summary>
        private bool BookTap(MotionEvent e)
        {
            Action action = null;

            if (e.RawX >= leftTapThreshold && e.RawX <= rightTapThreshold)
            {
                action = OnTap;
            }
            else if (FastPageFlipEnabled)
            {
                if (e.RawX < leftTapThreshold)
                {
                    action = OnPrevPage;
                }
                else if (e.RawX > rightTapThreshold)
                {
                    action = OnNextPage;
                }
            }

            if (action != null)
                action();

            return true;
        }

        // allow to listen to tap events
        public event Action OnTap;

        #endregion

        #region not implemented
        public bool OnSingleTapUp(MotionEvent e)
        {
            Log.Verbose(this, "OnSingleTapUp");
            return true;
        }
        #endregion

        #region Zooming

        /// <summary>
        /// Scaling is judged only at the end, so intermediate steps are accepted without any
        /// action.
        /// </summary>
        public bool OnScale(ScaleGestureDetector detector)
        {
            return true;
        }
        float initialScale;

        /// <summary>
        /// Cancels any pending tap and records the finger span at the start of the pinch.
        /// </summary>
        public bool OnScaleBegin(ScaleGestureDetector detector)
        {
            _cancelTap = true;

            initialScale = detector.CurrentSpan;
            return true;
        }

        public event Action OnScaledUp;
        public event Action OnScaledDown;

        /// <summary>
        /// Volatile because the UI thread sets it and the timer callback reads it.
        /// </summary>
        private volatile bool _cancelTap;

        /// <summary>
        /// A final span below the start span fires OnScaledDown, and one above it fires OnScaledUp;
        /// an unchanged span fires nothing.
        /// </summary>
        public void OnScaleEnd(ScaleGestureDetector detector)
        {
            Action action = null;

            if (detector.CurrentSpan < initialScale)
                action = OnScaledDown;
            else if (detector.CurrentSpan > initialScale)
                action = OnScaledUp;

            if (action != null)
                action();
        }

        #endregion

        public new event Action OnNextPage;

        public new event Action OnPrevPage;

        /// <summary>
        /// After base disposal, drops the detectors and the paging, size, repaint and scroll-end
        /// subscribers so this view no longer references them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            gestureDetector = null;
            mTouchDetector = null;
            OnRepaint = null;
            OnAnimateScrollEnd = null;
            OnNewSize = null;
            OnNextPage = null;
            OnPrevPage = null;
        }

    }
}
