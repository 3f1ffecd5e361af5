/*
 * Turns an Android Configuration into app-level events. The night-mode bits become an AppTheme
 * value that is handed to SystemThemeChanged.PublishIfChanged. The screen orientation is compared
 * with the one held by the IAppOrientationService resolved from IoCContainer, and
 * AppOrientationService publishes only on a mismatch. Both methods throw on a null configuration.
 */
namespace Ralmetra.Droid.Extensions
{
    #region Usings

    using System;
    using global::Android.Content;
    using global::Android.Content.Res;
    using Ralmetra.Events.RuntimeEvents;
    using Ralmetra.Mobile.IoC;
    using Ralmetra.Mobile.UI;

    #endregion

    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Compares current theme with new and if changed publishes event <see cref="Xamarin.Forms.OSAppTheme"/>
        /// </summary>
        /// <param name="newConfig">new configuration to compare</param>
        public static void PublishEventIfThemeChanged(this Configuration newConfig)
        {
            if (newConfig == null)
            {
                throw new ArgumentNullException(nameof(newConfig));
            }

            // NightMask keeps only the night-mode bits of UiMode and drops the others, such as the
            // device-type bits. A value outside the three cases publishes nothing.
            switch (newConfig.UiMode & UiMode.NightMask)
            {
                case UiMode.NightYes:
                    SystemThemeChanged.PublishIfChanged(Microsoft.Maui.ApplicationModel.AppTheme.Dark);
                    break;
                case UiMode.NightNo:
                    SystemThemeChanged.PublishIfChanged(Microsoft.Maui.ApplicationModel.AppTheme.Light);
                    break;
                case UiMode.NightUndefined:
                    SystemThemeChanged.PublishIfChanged(Microsoft.Maui.ApplicationModel.AppTheme.Unspecified);
                    break;
            }
        }

        /// <summary>
        /// Compares current orientation with configuration and if changed publishes event <see cref="Ralmetra.Mobile.UI.AppOrientationService"/>
        /// </summary>
        /// <param name="configuration">new configuration to compare</param>
        public static void PublishIfOrientationChanged(this Configuration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // An IAppOrientationService must be registered in IoCContainer, or the Resolve call
            // fails. The orientation is converted once for the comparison and again for
            // publishing.
            if (configuration.Orientation.ToViewportOrientation() != IoCContainer.Instance.Resolve<IAppOrientationService>().CurrentOrientation)
            {
                AppOrientationService.PublishIfOrientationChanged(configuration.Orientation.ToViewportOrientation());
            }
        }
    }
}
