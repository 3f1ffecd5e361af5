/*
 * A web view for EPUB pages that changes scrolling, redraw and key handling according to the
 * device model reported by DeviceHardwareUtils. On some InkBook models and on Afterglow2,
 * scrolling writes View's scroll fields through reflection and informs the page script. On those
 * devices invalidation is delayed or dropped, and PageUp/PageDown are raised as
 * InkBookPreImeKeyEvent before the IME sees them. Taps are converted to view-local coordinates and
 * sent to page JavaScript functions.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Java.Lang;
using Ralmetra.Android.Eink.EpubViewer;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Utils;
using Exception = System.Exception;
using Point = global::Android.Graphics.Point;
using View = global::Android.Views.View;

namespace Ralmetra.Activities.WP7Epub
{
    public class WP7WebView : EpubWebView
    {
        public WP7WebView(Context ctx)
            : base(ctx)
        {
        }

        public WP7WebView(IntPtr javaRef, global::Android.Runtime.JniHandleOwnership own)
            : base(javaRef, own)
        {
        }

        public WP7WebView(Context ctx, IAttributeSet attrSet, int style)
            : base(ctx, attrSet, style)
        {
        }

        public WP7WebView(Context ctx, IAttributeSet attrSet)
            : base(ctx, attrSet)
        {
        }

        protected override void NativeTap(MotionEvent ev, bool makeItDouble)
        {
            int[] loc = new int[2];
            this.GetLocationOnScreen(loc);

            // Subtracts the view's on-screen origin from the raw coordinates, so a tap at RawX 500
            // on a view starting at x 100 becomes 400.
            float x = ev.RawX - loc[0];
            float y = ev.RawY - loc[1];

            // A double tap asks the page for an image at that point, a single tap for a URL.
            string methodName = makeItDouble ? "getImageFromLocation" : "getUrlFromLocation";

            try
            {
                // Coordinates are truncated to int before being formatted into the javascript:
                // URL; a Java RuntimeException from LoadUrl is swallowed.
                LoadUrl(string.Format("javascript:{0}({1}, {2})", methodName, (int)x, (int)y));
            }
            catch (Java.Lang.RuntimeException)
            {
                // ignore - nie wiem czemu on czasem rzuca ten wyjatek, nie powinno go byc.
            }
        }

        /// <summary>
        /// new Handler() binds to the looper of the thread that constructs the view, so delayed
        /// invalidations run on that thread.
        /// </summary>
        private Handler _handler = new Handler();
        private Action _invalidateAction;

        private Point _scrollToTarget;

        public override void ScrollTo(int x, int y)
        {
            // && binds tighter than ||, so Afterglow2 takes the reflection path regardless of the
            // InkBook checks.
            if (DeviceHardwareUtils.IsInkBook && DeviceHardwareUtils.IsInkBookExplore == false && DeviceHardwareUtils.IsInkBookCalypso == false
                || DeviceHardwareUtils.IsAfterglow2)
            {
                InkBookScrollTo(x, y);
            }
            else
            {
                base.ScrollTo(x, y);
            }
        }

        public override void ScrollBy(int x, int y)
        {
            // Only these InkBook models turn the relative offset into an absolute target;
            // Afterglow2 uses the base ScrollBy here.
            if (DeviceHardwareUtils.IsInkBook && DeviceHardwareUtils.IsInkBookExplore == false && DeviceHardwareUtils.IsInkBookCalypso == false)
            {
                int scrollX = ScrollX + x;
                int scrollY = ScrollY + y;
                InkBookScrollTo(scrollX, scrollY);
            }
            else
            {
                base.ScrollBy(x, y);
            }
        }

        public override void Invalidate(int l, int t, int r, int b)
        {
            // On Afterglow2 invalidations are debounced: each call cancels the pending one and
            // schedules a new one 300 ms later, so a burst collapses into one redraw using the
            // last call's rectangle.
            if (DeviceHardwareUtils.IsAfterglow2)
            {
                if (_invalidateAction != null)
                {
                    _handler.RemoveCallbacks(_invalidateAction);
                }

                _invalidateAction = () =>
                {
                    base.Invalidate(l, t, r, b);
                    _invalidateAction = null;
                };
                _handler.PostDelayed(_invalidateAction, 300);

            }
            else if (DeviceHardwareUtils.IsInkBook == false || DeviceHardwareUtils.IsInkBookExplore || DeviceHardwareUtils.IsInkBookCalypso)
            {
                // InkBook models other than Explore and Calypso reach neither branch, so their
                // invalidations are dropped.
                base.Invalidate(l, t, r, b);
            }
        }

        public override void PostInvalidateOnAnimation()
        {
            // The parameterless form is skipped on Afterglow2 as well as on InkBook models other
            // than Explore and Calypso; the rectangle form below skips only those InkBook models.
            if ((DeviceHardwareUtils.IsInkBook == false && DeviceHardwareUtils.IsAfterglow2 == false) || (DeviceHardwareUtils.IsInkBookExplore || DeviceHardwareUtils.IsInkBookCalypso))
            {
                base.PostInvalidateOnAnimation();
            }
        }

        public override void PostInvalidateOnAnimation(int left, int top, int right, int bottom)
        {
            if (DeviceHardwareUtils.IsInkBook == false || DeviceHardwareUtils.IsInkBookExplore || DeviceHardwareUtils.IsInkBookCalypso)
            {
                base.PostInvalidateOnAnimation(left, top, right, bottom);
            }
        }

        public event EventHandler<KeyEvent> InkBookPreImeKeyEvent;

        public override bool DispatchKeyEventPreIme(KeyEvent e)
        {
            // Calypso is not excluded here, unlike in the scroll overrides. PageUp and PageDown
            // are reported as handled even when no handler is subscribed; other keys go to the
            // base.
            if ((DeviceHardwareUtils.IsInkBook && DeviceHardwareUtils.IsInkBookExplore == false) || DeviceHardwareUtils.IsAfterglow2)
            {
                switch (e.KeyCode)
                {
                    case Keycode.PageUp:
                    case Keycode.PageDown:
                        InkBookPreImeKeyEvent?.Invoke(this, e);
                        return true;
                }
            }

            return base.DispatchKeyEventPreIme(e);
        }

        private bool InkBookScrollTo(int x, int y)
        {
            try
            {
                // Writes View's private mScrollX and mScrollY directly through Java reflection
                // instead of going through base ScrollTo.
                Java.Lang.Class handle = Java.Lang.Class.FromType(typeof(View));
                Java.Lang.Reflect.Field mScrollX = handle.GetDeclaredField("mScrollX");
                Java.Lang.Reflect.Field mScrollY = handle.GetDeclaredField("mScrollY");
                mScrollX.Accessible = true;
                mScrollY.Accessible = true;

                mScrollX.GetInt(this);
                mScrollY.GetInt(this);

                mScrollX.SetInt(this, x);
                mScrollY.SetInt(this, y);

                // Calls invalidateParentCaches through JNI, then passes the new offset to the page
                // script and posts an invalidate.
                IntPtr methodId = global::Android.Runtime.JNIEnv.GetMethodID(handle.Handle,
                    "invalidateParentCaches", "()V");
                global::Android.Runtime.JNIEnv.CallObjectMethod(Handle, methodId);

                LoadUrl($"javascript:setInkBookScroll({x},{y});");

                PostInvalidate();

                return true;
            }
#pragma warning disable 0168
            catch (Exception e)
#pragma warning restore 0168
            {
                // Any failure in the reflection or JNI calls is reported as false rather than
                // thrown.
                return false;
            }
        }
    }
}
