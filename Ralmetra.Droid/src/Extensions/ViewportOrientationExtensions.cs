/*
 * Maps the cross-platform viewport orientation onto Android's ScreenOrientation, accepting only
 * portrait and landscape.
 */
using System;
using Android.Content.PM;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Droid.Extensions
{
    public static class ViewportOrientationExtensions
    {
        public static ScreenOrientation ToScreenOrientation(this ViewportOrientation orientation)
        {
            switch (orientation)
            {
                case ViewportOrientation.Portrait:
                    return ScreenOrientation.Portrait;

                case ViewportOrientation.Landscape:
                    return ScreenOrientation.Landscape;

                // Any other value, including an undefined cast integer, throws
                // ArgumentOutOfRangeException carrying the rejected value, so callers must not
                // pass orientations beyond these two.
                default:
                    throw new ArgumentOutOfRangeException(
                        paramName: nameof(orientation),
                        actualValue: orientation,
                        message: "Unsupported ViewportOrientation");
            }
        }
    }
}
