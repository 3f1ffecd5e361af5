/*
 * Attaches and detaches without changing anything on Android; both overrides are empty.
 */
using Android.Views;
using Ralmetra.Droid.Renderers.Effects;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers.Effects
{
    public class NoContentAdjustmentPlatformEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
        }

        protected override void OnDetached()
        {
        }
    }
}
