/*
 * Wraps a MAUI ContentPage in an AndroidX support Fragment. It reads Application.Current's
 * UserAppTheme and Resources before CreateSupportFragment and assigns them back afterwards, so
 * whatever fragment creation changes in them is put back. Application.Current must be non-null.
 */
namespace Ralmetra.Droid.Extensions
{
    #region Usings

    using System;
    using AndroidX.Fragment.App;
    using global::Android.Content;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Compatibility.Platform.Android;

    #endregion

    public static class ContentPageExtensions
    {
        #region Methods

        public static Fragment CreateThemedFragment(this ContentPage view, Context context)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Captured before fragment creation, because the restore after it needs the earlier
            // values.
            var currentTheme = Microsoft.Maui.Controls.Application.Current.UserAppTheme;
            var resource = Microsoft.Maui.Controls.Application.Current.Resources;

            var fragment = view.CreateSupportFragment(context);

            Microsoft.Maui.Controls.Application.Current.UserAppTheme = currentTheme; // preserves the theme after creating fragment
            // Resources gets the same restore as the theme, which stops the fragment from leaving
            // a different resource dictionary in place.
            Microsoft.Maui.Controls.Application.Current.Resources = resource;
            
            return fragment;
        }

        #endregion
    }
}
