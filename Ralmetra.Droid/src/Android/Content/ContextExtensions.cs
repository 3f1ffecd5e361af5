/*
 * Android Context helpers that convert between dp, pixels and sp using the display density
 * relative to the 160 dpi baseline. They also load drawables and bitmaps from resources, map the
 * platform orientation to ViewportOrientation, and read styled attributes.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using AndroidX.Core.Content;
using Ralmetra.Mobile.UI;

namespace Android.Content 
{
    public static class ContextExtensions
    {
        private const double BaseDpi = 160;

        /// <summary>
        /// Scales by DensityDpi / 160 and floors the result, so 10 dp at 480 dpi gives 30 px, and
        /// 10.5 dp at 420 dpi gives 27.5625, which floors to 27.
        /// </summary>
        public static int DpToPixels(this Context context, double dp)
        {
            var metrics = context.Resources.DisplayMetrics;
            return (int) Math.Floor(dp * ((int) metrics.DensityDpi / BaseDpi));
        }

        /// <summary>
        /// Inverse of DpToPixels without rounding: 27 px at 420 dpi gives about 10.29 dp.
        /// </summary>
        public static double PixelsToDp(this Context context, double px)
        {
            var metrics = context.Resources.DisplayMetrics;
            return px / ((int) metrics.DensityDpi / BaseDpi);
        }

        public static double DpToSp(this Context context, double dp) 
        {
            // Goes through the floored pixel value before dividing by ScaledDensity, so a larger
            // user font scale lowers the result.
            return context.DpToPixels(dp) / context.Resources.DisplayMetrics.ScaledDensity;
        }

        public static Drawable GetDrawableCompat(this Context context, int id)
        {
            return ContextCompat.GetDrawable(context, id);
        }

        public static Bitmap GetBitmapFromResource(this Context context, int id)
        {
            return BitmapFactory.DecodeResource(context.Resources, id);
        }

        public static ViewportOrientation GetViewportOrientation(this Context context)
        {
            var orientation = context.Resources?.Configuration?.Orientation;
            // Missing resources or configuration default to Portrait.
            if (orientation == null)
            {
                return ViewportOrientation.Portrait;
            }

            // Any value other than Portrait, including Undefined, maps to Landscape.
            return orientation == global::Android.Content.Res.Orientation.Portrait
                ? ViewportOrientation.Portrait
                : ViewportOrientation.Landscape;
        }

        public static ViewportOrientation ToViewportOrientation(this global::Android.Content.Res.Orientation orientation)
        {
            return orientation == global::Android.Content.Res.Orientation.Portrait
                ? ViewportOrientation.Portrait
                : ViewportOrientation.Landscape;
        }

        public static TypedArray GetTypedArray(this Context context, IAttributeSet attributeSet, int[] attr)
        {
            return context.ObtainStyledAttributes(attributeSet, attr, 0, 0);
        }
    }
}
