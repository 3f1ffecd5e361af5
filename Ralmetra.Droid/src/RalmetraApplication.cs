/*
 * Android application class that builds the MAUI service provider at process start and registers
 * itself for activity lifecycle callbacks. It counts started activities so that
 * DroidAppStateService hears when the app enters the foreground, resumes and goes to the
 * background. Stops and starts caused by configuration changes are not reported. Three methods are
 * exported to Java: a text resource lookup, a check on whether the country chooser will show, and
 * the log trace.
 */
using System;
using Android.App;
using Android.OS;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Helpers;
using Ralmetra.Droid.Native;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.I18n;
using Optional;
using Sentry;
using Java.Util;
using Microsoft.Maui.ApplicationModel;
using Ralmetra.Mobile.UITests.Common.Utils;

namespace Ralmetra.Droid
{
    [Application(LargeHeap = true, ResizeableActivity = false, AllowBackup = false)]
    public class RalmetraApplication : Application, Application.IActivityLifecycleCallbacks, Microsoft.Maui.IPlatformApplication
    {
        /// <summary>
        /// Activities started but not yet stopped; 1 means the first visible activity and 0 means
        /// none.
        /// </summary>
        private int _activeActivities;
        /// <summary>
        /// Taken from the most recently stopped activity, so the next start also sees whether that
        /// stop was a configuration change.
        /// </summary>
        private bool _isActivityChangingConfiguration;

        public RalmetraApplication(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        /// <summary>
        /// The services of the app's MAUI program (its handlers), made when the process starts.
        /// </summary>
        public IServiceProvider Services { get; private set; }

        public Microsoft.Maui.IApplication Application => Microsoft.Maui.Controls.Application.Current;

        public override void OnCreate()
        {
            base.OnCreate();
            Services = MauiProgram.CreateMauiApp().Services;
            // Services is assigned first, so anything reading the current platform application
            // finds it already set.
            Microsoft.Maui.IPlatformApplication.Current = this;
            Platform.Init(this);


            // From here on, the lifecycle methods below run for every activity in the process.
            RegisterActivityLifecycleCallbacks(this);

            DroidLogService.Instance.Init();
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(global::Android.App.Activity activity, Bundle savedInstanceState)
        {
        }

        public void OnActivityDestroyed(global::Android.App.Activity activity)
        {
        }

        public void OnActivityPaused(global::Android.App.Activity activity)
        {
        }

        public void OnActivityResumed(global::Android.App.Activity activity)
        {
            // Resume is reported only while exactly one activity is started and no configuration
            // change is under way, matching the foreground rule in OnActivityStarted.
            if (_activeActivities == 1 && !_isActivityChangingConfiguration)
            {
                DroidAppStateService.OnResumed();
            }
            AnimationHelper.OverrideAnimationDurationAsNeeded();
        }

        public void OnActivitySaveInstanceState(global::Android.App.Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(global::Android.App.Activity activity)
        {
            _activeActivities++;

            Ralmetra.Core.Utils.Client.Extensions.LogExtensions.LogDebug("RalmetraApplication",
                $"OnActivityStarted count {_activeActivities}");

            if (_activeActivities == 1 && !_isActivityChangingConfiguration)
            {
                DroidAppStateService.OnEnterForeground();
            }
        }

            public void OnActivityStopped(global::Android.App.Activity activity)
        {
            _activeActivities--;

            Ralmetra.Core.Utils.Client.Extensions.LogExtensions.LogDebug("RalmetraApplication",
            $"OnActivityStopped count {_activeActivities}");
            // Set before the check. On a rotation, the stop takes the count from 1 to 0 with the
            // flag true, so no background event is sent; the recreated activity's start goes from
            // 0 to 1, still sees true, and sends no foreground event.
            _isActivityChangingConfiguration = activity.IsChangingConfigurations;
            
            if (_activeActivities == 0 && !_isActivityChangingConfiguration)
            {
                DroidAppStateService.OnEnterBackground();
            }
        }

        [Java.Interop.Export("GetAppTextResource")]
        public string GetAppTextResource(string resourceId)
        {
            return UiTestsShared.GetAppTextResource(resourceId);
        }

        [Java.Interop.Export(nameof(WillShowCountryChooseScreen))]
        public bool WillShowCountryChooseScreen()
        {
            var locale = Locale.Default.Language;
            var countryOption = CountryConvert.FromIsoCode(locale);
            // Returns false when the default locale's language maps to a country, and true when it
            // does not.
            return countryOption.Map(_=> false).ValueOr(true);
        }

        [Java.Interop.Export(nameof(GetAppLog))]
        public string GetAppLog()
        {
            return Ralmetra.Core.Utils.Client.Log.BaseLogService.BuildTrace();
        }
    }
}
