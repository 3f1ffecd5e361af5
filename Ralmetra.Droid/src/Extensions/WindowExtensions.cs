/*
 * Styles an Android window's system bars for light or dark screens. Both public methods make the
 * status bar transparent, pick a navigation bar color by UI mode and set flags that let content
 * draw behind the bars. They differ only in the status bar icon flag. UI mode follows the user's
 * theme when one was set, otherwise the device night mode.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Ralmetra.Theme;
using Optional;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace Ralmetra.Droid.Extensions
{
    public static class WindowExtensions
    {
        public static void SetLightStyle(this Window window)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));

            window.SetStatusBarColor(Color.Transparent);
            window.SetNavigationBarColor(window.NavigationBarColor());
            // Light style always sets LightStatusBar, so status bar icons are drawn dark over the
            // transparent bar.
            window.DecorView.SystemUiVisibility = window.LightStyleSystemUiVisibility();
        }

        /// <summary>
        /// Navigation bar colors for light and dark UI mode, chosen by NavigationBarColor below.
        /// </summary>
        private static readonly Lazy<Color> LightNavigationBarColor =
            new Lazy<Color>(Xamarin.Forms.Color.FromHex("F4F4F4").ToAndroid());
        private static readonly Lazy<Color> DarkNavigationBarColor =
            new Lazy<Color>(Xamarin.Forms.Color.FromHex("000001").ToAndroid());

        private static Color NavigationBarColor(this Window window) =>
            window.IsLightUiMode() ? LightNavigationBarColor.Value : DarkNavigationBarColor.Value;

        /// <summary>
        /// LightNavigationBar is added only in light UI mode, matching the light bar color returned
        /// by NavigationBarColor.
        /// </summary>
        private static StatusBarVisibility LightStyleSystemUiVisibility(this Window window) =>
            window.IsLightUiMode()
                ? (StatusBarVisibility)(SystemUiFlags.LightStatusBar | SystemUiFlags.LayoutFullscreen | SystemUiFlags.LayoutStable | SystemUiFlags.LightNavigationBar)
                : (StatusBarVisibility)(SystemUiFlags.LightStatusBar | SystemUiFlags.LayoutFullscreen | SystemUiFlags.LayoutStable);

        public static void SetDarkStyle(this Window window)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));

            window.SetStatusBarColor(Color.Transparent);
            window.SetNavigationBarColor(window.NavigationBarColor());
            window.DecorView.SystemUiVisibility = window.DarkStyleSystemUiVisibility();
        }

        /// <summary>
        /// Same as the light style minus LightStatusBar, which leaves status bar icons light; the
        /// navigation bar flag still follows the UI mode.
        /// </summary>
        private static StatusBarVisibility DarkStyleSystemUiVisibility(this Window window) =>
            window.IsLightUiMode()
                ? (StatusBarVisibility)(SystemUiFlags.LayoutFullscreen | SystemUiFlags.LayoutStable | SystemUiFlags.LightNavigationBar)
                : (StatusBarVisibility)(SystemUiFlags.LayoutFullscreen | SystemUiFlags.LayoutStable);

        private static bool IsLightUiMode(this Window window)
        {
            // An explicitly set user theme overrides the device setting.
            if (UserTheme.WasSet)
            {
                return UserTheme.IsLight;
            }

            return window.Context
                .SomeNotNull()
                .FlatMap(context => context.Resources.SomeNotNull())
                .FlatMap(res => res.Configuration.SomeNotNull())
                .Map(conf =>
                {
                    // Masking keeps only the night bits of UiMode. Undefined night mode and any
                    // missing context, resources or configuration all count as light.
                    var currentNightMode = conf.UiMode & UiMode.NightMask;
                    switch (currentNightMode)
                    {
                        case UiMode.NightNo:
                            return true;
                        case UiMode.NightYes:
                            return false;
                        case UiMode.NightUndefined:
                        default:
                            return true;
                    }
                })
                .ValueOr(true);
        }
    }
}
