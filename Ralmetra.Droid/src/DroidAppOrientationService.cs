/*
 * Android orientation service, created once through a lazy singleton and starting from the
 * application context's current orientation. Locking records the orientation in the base service
 * and applies it to the current activity. The phone-only force and release calls do nothing on
 * other device idioms.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.UI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralmetra.Droid
{
    public class DroidAppOrientationService : AppOrientationService
    {
        /// <summary>
        /// Hides the base Instance, so callers going through this type get the Android
        /// implementation.
        /// </summary>
        public new static IAppOrientationService Instance => LazyInstance.Value;

        private DroidAppOrientationService() : base(global::Android.App.Application.Context.GetViewportOrientation())
        {
        }

        public override void LockOrientation(ViewportOrientation orientation)
        {
            base.LockOrientation(orientation);
            Platform.CurrentActivity.RequestedOrientation = orientation.ToScreenOrientation();
        }

        public override void ForcePhonePortrait()
        {
            if (Device.Idiom != TargetIdiom.Phone)
            {
                return;
            }

            LockOrientation(ViewportOrientation.Portrait);
        }

        public override void ReleaseForcePhonePortrait()
        {
            if (Device.Idiom != TargetIdiom.Phone)
            {
                return;
            }

            // Hands rotation back to the sensor directly rather than through LockOrientation.
            Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Sensor;
        }
        
        private static readonly Lazy<IAppOrientationService> LazyInstance = new Lazy<IAppOrientationService>(() => new DroidAppOrientationService());
    }
}
