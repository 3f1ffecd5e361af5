namespace Ralmetra.Droid.Helpers
{
    using Settings = global::Android.Provider.Settings;
    #region Usings

    using System;
    using global::Android.App;
    using global::Android.OS;
    using global::Android.Provider;
    using global::Android.Runtime;
    using Optional;
    using Xamarin.Forms.Internals;
    using Ralmetra.Core.Utils.Client.Extensions;

    #endregion

    /// <summary>
    /// Works around animations that break when the system animator duration scale is zero, which
    /// happens in power-save mode.
    /// </summary>
    public static class AnimationHelper
    {
        #region Fields

        private const string AndroidValueAnimatorClass = "android/animation/ValueAnimator";
        private const string SetDurationScaleMethodName = "setDurationScale";

        #endregion

        #region Methods

        /// <summary>
        /// Overrides animation duration as needed. There are special circumstances under which animations don't work.
        /// It usually happens if user enabled battery saving mode, but it also occured for users without it.
        /// Reference for this fix was taken from: https://stackoverflow.com/a/39404632
        /// 
        /// Example situation - there were crashes when closing the camera overlay in the privacy policy view.
        /// Because of battery saving mode fast forward animation was broken andP.Show with puffing animation failed 
        /// </summary>
        public static void OverrideAnimationDurationAsNeeded()
        {
            var contentResolver = Application.Context.ContentResolver;
            const string gDurationScaleName = Settings.Global.AnimatorDurationScale;
            const float saneAnimationDuration = 1f;
            // A missing setting reads as 0, which is treated the same as animations being switched
            // off.
            var gDurationScale = Settings.Global.GetFloat(contentResolver, gDurationScaleName, 0f);

            // Only a positive scale with power saving off is left untouched; any other case forces
            // the scale back to 1.
            if (gDurationScale > 0f && !IsPowerSaveModeEnabled())
            {
                // Currently we don't resolve any problems for such scenario.
                return;
            }

            try
            {
                var clazz = JNIEnv.FindClass(AndroidValueAnimatorClass);
                // "(F)V" is the JNI signature of a static method taking one float and returning
                // nothing.
                var method = JNIEnv.GetStaticMethodID(clazz, SetDurationScaleMethodName, "(F)V");
                JNIEnv.CallStaticVoidMethod(clazz, method, new JValue(saneAnimationDuration));
                // The class reference from FindClass is released once the call is done.
                if (clazz != IntPtr.Zero)
                {
                    JNIEnv.DeleteGlobalRef(clazz);
                }

                // https://forums.xamarin.com/discussion/64784/xamarin-forms-3-3-0-topresentasync-synchronous-and-alwaysanimate
                // According to link breaking changes introduced in Xamarin.Forms 3.3.0 cause problems with some animations.
                // This should resolve problems with hidden Ticker and without DurationScale xamarin Forms can't set all animations properly
                Xamarin.Forms.Internals.Ticker.SetDefault(Xamarin.Forms.Device.PlatformServices.CreateTicker());
            }
            catch (Exception e)
            {
                // Reflection on a hidden platform method can fail on some devices, so errors are
                // only reported and startup continues.
                contentResolver.LogReport(e, nameof(AnimationHelper) + " " + nameof(OverrideAnimationDurationAsNeeded));
            }
        }

        private static bool IsPowerSaveModeEnabled()
        {
            var powerManager = (PowerManager) Application.Context.GetSystemService(Application.PowerService);
            var option = powerManager.SomeNotNull();

            // A null power service counts as power saving off.
            return option.Match(
                manager => manager.IsPowerSaveMode,
                () => false);
        }

        #endregion
    }
}
