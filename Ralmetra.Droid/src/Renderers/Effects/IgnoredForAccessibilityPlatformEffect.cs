/*
 * Hides the native control from accessibility services by setting its importance to No on attach;
 * detaching does not restore it.
 */
using Ralmetra.Droid.Renderers.Effects;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers.Effects
{
    public class IgnoredForAccessibilityPlatformEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            Control.ImportantForAccessibility =
                global::Android.Views.ImportantForAccessibility.No;
        }

        protected override void OnDetached()
        {
        }
    }
}
