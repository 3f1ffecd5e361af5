/*
 * Keeps the left and right edges of the viewer page free of system gestures on Android 10 and
 * newer. After each layout it sets two 16 dp strips along the side edges as the view's system
 * gesture exclusion rects. When the window's decor view has the immersive-sticky flag, it sets an
 * empty list instead.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Ralmetra.Droid.Extensions;
using Optional;
using Optional.Unsafe;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Viewer
{
    public class ViewerViewRenderer : PageRenderer
    {
        private const int ExclusionWidthDp = 16;
        private Option<List<Rect>> _exclusionRects;

        public ViewerViewRenderer(Context context) : base(context)
        {
        }

        public ViewerViewRenderer()
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            this.UpdateGestureExclusion();
        }

        private void UpdateGestureExclusion()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
            {
                return;
            }

            // The rects are built on the first layout only; later layouts reuse that first Width
            // and Height.
            this._exclusionRects.MatchNone(this.FillExclusionRects);

            Activity activity = Xamarin.Essentials.Platform.CurrentActivity;
            activity.Window.SomeNotNull().MatchSome(this.ApplyExclusionRects);
        }

        private void FillExclusionRects()
        {
            Activity activity = Xamarin.Essentials.Platform.CurrentActivity;
            int exclusionWidth = activity.DpToPixels(ExclusionWidthDp);
            Rect leftRect = new Rect(0, 0, exclusionWidth, this.Height);
            // Example: with a width of 1080 px and 16 dp equal to 44 px, the left strip covers
            // 0–44 and the right strip covers 1036–1080.
            Rect rightRect = new Rect(this.Width - exclusionWidth, 0, this.Width, this.Height);
            var exclusions = new List<Rect> { leftRect, rightRect };
            this._exclusionRects = Option.Some(exclusions);
        }

        private static readonly List<Rect> EmptyRectsList = new List<Rect>(0);

        private void ApplyExclusionRects(Window window)
        {
            // ValueOrFailure cannot fail here, because UpdateGestureExclusion fills the option
            // before calling this.
            this.SystemGestureExclusionRects = window.DecorView.SystemUiVisibility.HasFlag((StatusBarVisibility)SystemUiFlags.ImmersiveSticky)
                ? EmptyRectsList
                : this._exclusionRects.ValueOrFailure();
        }
    }
}
