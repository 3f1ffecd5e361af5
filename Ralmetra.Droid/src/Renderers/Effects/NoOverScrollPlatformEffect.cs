/*
 * Turns off the over-scroll edge effect of the native control on attach and leaves it off after
 * detaching.
 */
using Android.Views;
using Ralmetra.Droid.Renderers.Effects;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers.Effects
{
    public class NoOverScrollPlatformEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            Control.OverScrollMode = OverScrollMode.Never;
        }

        protected override void OnDetached()
        {
        }
    }
}
