/*
 * Maps image aspect values to Android ImageView scale types: Fill to FitXy, AspectFill to
 * CenterCrop and anything else to FitCenter. Each scale type is fetched once and kept in a static
 * field. The MAUI overload routes through the Forms one, so both share the same cache.
 */
using Android.Widget;
using Xamarin.Forms;

namespace Ralmetra.Droid.Renderers
{
    internal static class FastImageExtensions
    {
        public static ImageView.ScaleType ToScaleType(this Aspect aspect)
        {
            switch (aspect)
            {
                case Aspect.Fill:
                    return _sFill ?? (_sFill = ImageView.ScaleType.FitXy);
                case Aspect.AspectFill:
                    return _sAspectFill ?? (_sAspectFill = ImageView.ScaleType.CenterCrop);
                default:
                    return _sAspectFit ?? (_sAspectFit = ImageView.ScaleType.FitCenter);
            }
        }

        /// <summary>
        /// The same for a MAUI Aspect (the app's images give those).
        /// </summary>
        public static ImageView.ScaleType ToScaleType(this Microsoft.Maui.Aspect aspect) => aspect switch
        {
            Microsoft.Maui.Aspect.Fill => Aspect.Fill.ToScaleType(),
            Microsoft.Maui.Aspect.AspectFill => Aspect.AspectFill.ToScaleType(),
            _ => Aspect.AspectFit.ToScaleType(),
        };

        /// <summary>
        /// Empty until the matching aspect is first converted, then reused on every later call.
        /// </summary>
        private static ImageView.ScaleType _sFill;
        private static ImageView.ScaleType _sAspectFill;
        private static ImageView.ScaleType _sAspectFit;
    }
}
